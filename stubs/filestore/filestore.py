# Stands for the file store of metaserver.get_file (metaserver.file_providers): content-addressed files.
# A file of the folder is named sha256z<SHA-256 of its bytes, hex>; GET /file/<name> answers it.
# The names are printed at the start, with the file each stands for.
# usage: python3 filestore.py <folder> [port]   (0 or none: a free port)
import hashlib, threading, os, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

printing = threading.Lock()

def say(*parts):  # one whole line at a time from the serving threads
    with printing:
        print(*parts, flush=True)

root = sys.argv[1]
files = {}
for folder, _, names in os.walk(root):
    for name in names:
        full = os.path.join(folder, name)
        with open(full, "rb") as f:
            files["sha256z" + hashlib.sha256(f.read()).hexdigest()] = full

class Handler(BaseHTTPRequestHandler):
    def end_headers(self):  # each answer closes its connection, and says so, so that no client reuses it
        self.send_header("Connection", "close")
        super().end_headers()

    def do_GET(self):
        path = urlsplit(self.path).path
        full = files.get(path[len("/file/"):]) if path.startswith("/file/") else None
        body = open(full, "rb").read() if full else b"no such file\n"
        self.send_response(200 if full else 404)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)
        say("sent" if full else "missing", path)

    def log_message(self, *args):
        pass

server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 0), Handler)
print("listening on http://127.0.0.1:%d/file/" % server.server_port, flush=True)
for name, full in sorted(files.items()):
    print(name, os.path.relpath(full, root), flush=True)
server.serve_forever()
