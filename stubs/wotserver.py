#!/usr/bin/env python3
"""Stand-in for the World of Tanks community web server (worldoftanks.<domain>).

The program reaches it as an HTTP proxy (http_proxy=http://127.0.0.1:PORT), so every request line
holds the absolute URL; answers are computed from the data file by host and path.
Usage: wotserver.py [PORT] [DATAFILE]   (defaults 8765 and data.json beside this file; port 0
picks a free one). Prints "listening on 127.0.0.1:PORT" once it is ready.
"""
import json
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

DATA = {}


def clan_of(account_id):
    return next((c for c in DATA["clans"] if account_id in c["members"]), None)


def account(account_id):
    a = next((a for a in DATA["accounts"] if a["id"] == account_id), None)
    if a is None:
        return 200, {"status": "error", "error": "ACCOUNT_NOT_FOUND: no account %d" % account_id}
    return 200, {"status": "ok", "data": {"name": a["name"], "vehicles": a["vehicles"]}}


def clan(clan_id):
    c = next((c for c in DATA["clans"] if c["id"] == clan_id), None)
    if c is None:
        return 404, {"status": "error", "error": "CLAN_NOT_FOUND"}
    names = {a["id"]: a["name"] for a in DATA["accounts"]}
    members = [{"account_id": m, "account_name": names[m]} for m in c["members"]]
    return 200, {"status": "ok", "data": {"name": c["name"], "abbreviation": c["abbreviation"],
                                          "members": members}}


def search(query):
    text = query.get("search", [""])[0].lower()
    offset = int(query.get("offset", ["0"])[0])
    limit = int(query.get("limit", ["100"])[0])
    found = sorted((a for a in DATA["accounts"] if text in a["name"].lower()), key=lambda a: a["id"])
    items = []
    for a in found[offset:offset + limit]:
        c = clan_of(a["id"])
        items.append({"name": a["name"], "id": a["id"],
                      "clan": c and {"name": c["name"], "tag": c["abbreviation"], "id": c["id"]}})
    return 200, {"status": "ok", "data": {"items": items}}


def encyclopedia(domain):
    tanks = [t for t in DATA["tanks"] if domain in t["names"]]
    if not tanks:
        return 404, "<html><body>No such domain</body></html>"
    links = ['<a class="tank" href="/encyclopedia/tanks/%s/%s/">%s</a>'
             % (t["nation"], t["code"], t["names"][domain]) for t in tanks]
    return 200, "<html><body>\n%s\n</body></html>" % "\n".join(links)


ROUTES = [
    (r"/community/accounts/(\d+)/api/1\.2/", lambda m, q, d: account(int(m.group(1)))),
    (r"/community/clans/(\d+)/api/1\.0/", lambda m, q, d: clan(int(m.group(1)))),
    (r"/community/accounts/api/1\.2/", lambda m, q, d: search(q)),
    (r"/encyclopedia/tanks/", lambda m, q, d: encyclopedia(d)),
]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        host = (url.hostname or self.headers.get("Host", "")).lower()
        status, body = 404, "not found"
        if host.startswith("worldoftanks."):
            for pattern, answer in ROUTES:
                m = re.fullmatch(pattern, url.path)
                if m:
                    status, body = answer(m, parse_qs(url.query), host[len("worldoftanks."):])
                    break
        if isinstance(body, str):
            kind, raw = "text/html", body.encode("utf-8")
        else:
            kind, raw = "application/json", json.dumps(body, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", kind + "; charset=utf-8")
        self.send_header("Content-Length", str(len(raw)))
        self.end_headers()
        self.wfile.write(raw)


def main():
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
    path = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(__file__), "data.json")
    with open(path, encoding="utf-8") as f:
        DATA.update(json.load(f))
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
