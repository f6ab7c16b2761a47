# Stands for the URL shortener (bitly's v3 API) that EyesOnTheEarth.CreateShortcutURI asks for a short link.
# GET /v3/shorten?longUrl=<url>&format=txt answers the short link as text; GET /<code> redirects to the long URL.
# usage: python3 shortener.py [port]   (port 0 or none: a free one; the first line printed gives the address)
import hashlib, os, sys
from urllib.parse import urlsplit, parse_qs
sys.path.insert(0, os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
from service import say, Handler, start

links = {}

class Shortener(Handler):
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
        self.answer(301, "", [("Location", long_url)])

start(Shortener, 0).serve_forever()
