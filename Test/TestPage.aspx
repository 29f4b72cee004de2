<%@ Page Language="C#" AutoEventWireup="true" Inherits="ExpressIM.Test.Test" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>ExpressIM Test</title></head>
<body>
    <p>Signature: <%= Signature %></p>
    <p>Channel: <input id="channel" /> Message: <input id="message" /> <button type="button" onclick="publish()">Publish</button></p>
    <p id="result"></p>
    <script>
        function publish() {
            var xhr = new XMLHttpRequest();
            xhr.open('POST', 'TestPage.aspx/Publish');
            xhr.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
            xhr.onload = function () { document.getElementById('result').textContent = xhr.status + ' ' + xhr.responseText; };
            xhr.send(JSON.stringify({ message: document.getElementById('message').value, channel: document.getElementById('channel').value }));
        }
    </script>
</body>
</html>
