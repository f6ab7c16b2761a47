# Stands for the blob store behind DownloadManager's blob handlers (SetBlob / SetBlobStore "<url prefix>~<store>").
# Serves a folder; a file's blob id is the SHA-256 of its bytes.
#   GET /get.py?path=<p>&path=...  one line per path, in order: its blob id, or an empty line (BlobIdDownload)
#   GET|HEAD /<path>               the file, with its id in the header x-amz-meta-blob (FetchBlobDownload, blob:// handlers)
#   GET /<blob id>                 the blob
# usage: python3 blobstore.py <folder> [port]   (0 or none: a free port)
import hashlib, os, sys
from urllib.parse import urlsplit, parse_qs, unquote
sys.path.insert(0, os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
from service import say, Handler, start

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

class BlobStore(Handler):
    def do_GET(self, head=False):
        parts = urlsplit(self.path)
        if parts.path == "/get.py":
            paths = parse_qs(parts.query).get("path", [])
            ids = [blob_id(f) if f else "" for f in map(file_of, paths)]
            say("get.py", len(paths), "paths")
            return self.answer(200, "\n".join(ids))
        full = file_of(parts.path)
        if full:
            with open(full, "rb") as f:
                return self.answer(200, f.read(), [("x-amz-meta-blob", blob_id(full))], head)
        name = parts.path.lstrip("/")
        full = blob(name) if len(name) == 64 else None
        if full is None:
            return self.answer(404, "no such file or blob\n", head=head)
        say("blob", name)
        with open(full, "rb") as f:
            self.answer(200, f.read(), head=head)

    def do_HEAD(self):
        self.do_GET(True)

start(BlobStore, 1).serve_forever()
