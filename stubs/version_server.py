#!/usr/bin/env python3
# Stand-in for the version server (https://valdevia.example), which can't be had here.
# Usage: version_server.py PORT RELEASE_JSON FILES_DIR   (binds 127.0.0.1:PORT)
#   GET /api/Versions/InstallInfo/valdevia/latest?...  -> JSON string: base64 of the Windows-1252 bytes of RELEASE_JSON
#   GET /api/versions/{sys_version}                    -> FILES_DIR zipped at each request
# Request lines in absolute form (as a proxy receives them) are answered the same way.
import io, json, os, sys, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from base64 import b64encode
from urllib.parse import urlsplit

port, release_json, files_dir = int(sys.argv[1]), sys.argv[2], sys.argv[3]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path = urlsplit(self.path).path
        with open(release_json, encoding="utf-8") as f:
            text = f.read()
        if path.lower() == "/api/versions/installinfo/valdevia/latest":
            body = json.dumps(b64encode(text.encode("cp1252")).decode("ascii")).encode()
        elif path.lower() == "/api/versions/" + json.loads(text)["sys_version"].lower():
            buffer = io.BytesIO()
            with zipfile.ZipFile(buffer, "w", zipfile.ZIP_DEFLATED) as package:
                for folder, _, names in os.walk(files_dir):
                    for name in names:
                        full = os.path.join(folder, name)
                        package.write(full, os.path.relpath(full, files_dir))
            body = buffer.getvalue()
        else:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
