#!/bin/bash
# Builds the site and the IM server stand-in, starts the stand-in, fastcgi-mono-server4 and nginx on
# 127.0.0.1:8080, and stops them all when it ends (Ctrl+C).
set -e
cd "$(dirname "$0")"
dotnet build ExpressIM.csproj
dotnet build stubs/ImServer.csproj
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" Web.config; }
trap 'kill $(jobs -p) 2>/dev/null' EXIT
mono stubs/bin/ImServer.exe "$(setting Host | sed 's/.*://')" "$(setting AppKey)" "$(setting SecretKey)" &
fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c nginx.conf &
echo "http://127.0.0.1:8080/Test/TestPage.aspx"
echo "http://127.0.0.1:8080/Web/Test.aspx"
wait
