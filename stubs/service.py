# Shared by the local service stand-ins of stubs/ (analytics, shortener, blobstore, filestore, observables): the
# server on 127.0.0.1, its port from the command line, and the answer each route sends.
import sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

printing = threading.Lock()

def say(*parts):  # one whole line at a time from the serving threads
    with printing:
        print(*parts, flush=True)

class Handler(BaseHTTPRequestHandler):
    def end_headers(self):  # each answer closes its connection, and says so, so that no client reuses it
        self.send_header("Connection", "close")
        super().end_headers()

    def answer(self, status, body, headers=(), head=False):
        body = body.encode() if isinstance(body, str) else body
        self.send_response(status)
        self.send_header("Content-Length", str(len(body)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        if not head:
            self.wfile.write(body)

    def log_message(self, *args):
        pass

# The port is the argument after the service's own `arguments` ones (0 or none: a free one); the first line printed
# gives the address.
def start(handler, arguments, path="/"):
    port = int(sys.argv[arguments + 1]) if len(sys.argv) > arguments + 1 else 0
    server = ThreadingHTTPServer(("127.0.0.1", port), handler)
    print("listening on http://127.0.0.1:%d%s" % (server.server_port, path), flush=True)
    return server
