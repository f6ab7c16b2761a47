# Stands for the analytics event collector that Explorer.Utility.Analytics reports to (its baseURL).
# GET <path>?start=<client id> opens a session and answers its token; GET <path>?event=<name>&seq=<n>&value=<v>&session=<token>
# records the event (printed, one line each). usage: python3 analytics.py [port]   (0 or none: a free port)
import hashlib, threading, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

printing = threading.Lock()

def say(*parts):  # one whole line at a time from the serving threads
    with printing:
        print(*parts, flush=True)

sessions = set()

class Handler(BaseHTTPRequestHandler):
    def end_headers(self):  # each answer closes its connection, and says so, so that no client reuses it
        self.send_header("Connection", "close")
        super().end_headers()

    def do_GET(self):
        query = parse_qs(urlsplit(self.path).query, keep_blank_values=True)
        if "start" in query:
            token = hashlib.sha1(("%s %d" % (query["start"][0], len(sessions))).encode()).hexdigest()[:12]
            sessions.add(token)
            self.answer(200, token)
            return say("session", token, "start", query["start"][0])
        session = query.get("session", [""])[0]
        if "event" not in query or session not in sessions:
            return self.answer(400, "unknown session or no event")
        self.answer(200, "OK")
        say("event", session, query.get("seq", [""])[0], repr(query["event"][0]), query.get("value", [""])[0])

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
