# Stands for the file store of metaserver.get_file (metaserver.file_providers): content-addressed files.
# A file of the folder is named sha256z<SHA-256 of its bytes, hex>; GET /file/<name> answers it.
# The names are printed at the start, with the file each stands for.
# usage: python3 filestore.py <folder> [port]   (0 or none: a free port)
import hashlib, os, sys
from urllib.parse import urlsplit
sys.path.insert(0, os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
from service import say, Handler, start

root = sys.argv[1]
files = {}
for folder, _, names in os.walk(root):
    for name in names:
        full = os.path.join(folder, name)
        with open(full, "rb") as f:
            files["sha256z" + hashlib.sha256(f.read()).hexdigest()] = full

class FileStore(Handler):
    def do_GET(self):
        path = urlsplit(self.path).path
        full = files.get(path[len("/file/"):]) if path.startswith("/file/") else None
        self.answer(200 if full else 404, open(full, "rb").read() if full else "no such file\n")
        say("sent" if full else "missing", path)

server = start(FileStore, 1, "/file/")
for name, full in sorted(files.items()):
    print(name, os.path.relpath(full, root), flush=True)
server.serve_forever()
