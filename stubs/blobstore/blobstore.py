# Stands for the blob store behind DownloadManager's blob handlers (SetBlob / SetBlobStore "<url prefix>~<store>").
# Serves a folder; a file's blob id is the SHA-256 of its bytes.
#   GET /get.py?path=<p>&path=...  one line per path, in order: its blob id, or an empty line (BlobIdDownload)
#   GET|HEAD /<path>               the file, with its id in the header x-amz-meta-blob (FetchBlobDownload, blob:// handlers)
#   GET /<blob id>                 the blob
# usage: python3 blobstore.py <folder> [port]   (0 or none: a free port)
import hashlib, threading, os, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs, unquote

printing = threading.Lock()

def say(*parts):  # one whole line at a time from the serving threads
    with printing:
        print(*parts, flush=True)

root = os.path.realpath(sys.argv[1])

def file_of(path):
    full = os.path.realpath(os.path.join(root, unquote(path).lstrip("/")))
    return full if full.startswith(root + os.sep) and os.path.isfile(full) else None

def blob_id(full):
    with open(full, "rb") as f:
        return hashlib.sha256(f.read()).hexdigest()

def blob(blobid):
    for folder, _, names in os.walk(root):
        for name in names:
            if blob_id(os.path.join(folder, name)) == blobid:
                return os.path.join(folder, name)
    return None

class Handler(BaseHTTPRequestHandler):
    def end_headers(self):  # each answer closes its connection, and says so, so that no client reuses it
        self.send_header("Connection", "close")
        super().end_headers()

    def do_GET(self, head=False):
        parts = urlsplit(self.path)
        if parts.path == "/get.py":
            paths = parse_qs(parts.query).get("path", [])
            ids = [blob_id(f) if f else "" for f in map(file_of, paths)]
            say("get.py", len(paths), "paths")
            return self.answer(200, "\n".join(ids).encode())
        full = file_of(parts.path)
        if full:
            with open(full, "rb") as f:
                return self.answer(200, f.read(), blob_id(full), head)
        name = parts.path.lstrip("/")
        full = blob(name) if len(name) == 64 else None
        if full is None:
            return self.answer(404, b"no such file or blob\n", None, head)
        say("blob", name)
        with open(full, "rb") as f:
            self.answer(200, f.read(), None, head)

    def do_HEAD(self):
        self.do_GET(True)

    def answer(self, status, body, blobid=None, head=False):
        self.send_response(status)
        self.send_header("Content-Length", str(len(body)))
        if blobid:
            self.send_header("x-amz-meta-blob", blobid)
        self.end_headers()
        if not head:
            self.wfile.write(body)

    def log_message(self, *args):
        pass

server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 0), Handler)
print("listening on http://127.0.0.1:%d/" % server.server_port, flush=True)
server.serve_forever()
