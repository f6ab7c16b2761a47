# Stands for the analytics event collector that Explorer.Utility.Analytics reports to (its baseURL).
# GET <path>?start=<client id> opens a session and answers its token; GET <path>?event=<name>&seq=<n>&value=<v>&session=<token>
# records the event (printed, one line each). usage: python3 analytics.py [port]   (0 or none: a free port)
import hashlib, os, sys
from urllib.parse import urlsplit, parse_qs
sys.path.insert(0, os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
from service import say, Handler, start

sessions = set()

class Analytics(Handler):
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

start(Analytics, 0).serve_forever()
