# Stands for the URL shortener (bitly's v3 API) that EyesOnTheEarth.CreateShortcutURI asks for a short link.
# GET /v3/shorten?longUrl=<url>&format=txt answers the short link as text; GET /<code> redirects to the long URL.
# usage: python3 shortener.py [port]   (port 0 or none: a free one; the first line printed gives the address)
import hashlib, threading, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

printing = threading.Lock()

def say(*parts):  # one whole line at a time from the serving threads
    with printing:
        print(*parts, flush=True)

links = {}

class Handler(BaseHTTPRequestHandler):
    def end_headers(self):  # each answer closes its connection, and says so, so that no client reuses it
        self.send_header("Connection", "close")
        super().end_headers()

    def do_GET(self):
        parts = urlsplit(self.path)
        if parts.path == "/v3/shorten":
            long_url = parse_qs(parts.query).get("longUrl", [""])[0]
            if not long_url:
                return self.answer(400, "MISSING_ARG_LONGURL\n")
            code = hashlib.sha1(long_url.encode()).hexdigest()[:7]
            links[code] = long_url
            say("shortened", code, long_url)
            return self.answer(200, "http://127.0.0.1:%d/%s\n" % (self.server.server_port, code))
        long_url = links.get(parts.path.lstrip("/"))
        if long_url is None:
            return self.answer(404, "NOT_FOUND\n")
        self.send_response(301)
        self.send_header("Location", long_url)
        self.send_header("Content-Length", "0")
        self.end_headers()

    def answer(self, status, text):
        body = text.encode()
        self.send_response(status)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass

server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
print("listening on http://127.0.0.1:%d/" % server.server_port, flush=True)
server.serve_forever()
