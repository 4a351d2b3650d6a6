#!/usr/bin/env python3
"""Stand-in for the maker's update server and the vendor's site, on loopback only. The parts reach
it as their HTTP proxy (http_proxy=http://127.0.0.1:8089/), so it answers the addresses they ask for:
  http://updates.example/config/config.txt              "url=" (Squid zip) and "htpasswd=" (helper zip)
  http://updates.example/config/upgradeAvailable.php?version=V   "true" when --newest is newer than V
  http://www.vendor-site.example/krakenConfig/blockedList.txt     the --blocked file, one site a line
  http://updates.example/squid.zip    the Squid for Windows folder (squid-files.sh), made at start
  http://updates.example/ncsa.zip     the NCSA helper that extractHTPasswd puts under c:\\squid
Usage: update-server.py [--port 8089] [--newest 1.5] [--blocked FILE]"""
import argparse, http.server, io, os, subprocess, tempfile, urllib.parse, zipfile

here = os.path.dirname(os.path.abspath(__file__))
parser = argparse.ArgumentParser()
parser.add_argument("--port", type=int, default=8089)
parser.add_argument("--newest", default="1.5")
parser.add_argument("--blocked", default=os.path.join(here, "blockedList.txt"))
args = parser.parse_args()


def squid_zip():
    data = io.BytesIO()
    with tempfile.TemporaryDirectory() as folder, zipfile.ZipFile(data, "w") as z:
        subprocess.run([os.path.join(here, "squid-files.sh"), folder], check=True)
        for path, dirs, files in os.walk(folder):
            name = os.path.relpath(path, folder)
            if name == ".":
                continue
            z.writestr(zipfile.ZipInfo(name + "/"), b"")
            for f in files:
                z.write(os.path.join(path, f), name + "/" + f)
        z.comment = b"Squid for Windows"
    return data.getvalue()


def helper_zip():
    data = io.BytesIO()
    with zipfile.ZipFile(data, "w") as z:
        z.writestr(zipfile.ZipInfo("libexec/"), b"")
        z.writestr("libexec/ncsa_auth.exe", "#!/bin/sh\nexec /usr/lib/squid/basic_ncsa_auth \"$@\"\n")
    return data.getvalue()


def newer(newest, version):
    def parts(v):
        return [int(p) for p in v.split(".") if p.isdigit()]
    return parts(newest) > parts(version)


files = {"updates.example/squid.zip": squid_zip(), "updates.example/ncsa.zip": helper_zip()}


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        where = (url.netloc or self.headers.get("Host", "")) + url.path
        query = urllib.parse.parse_qs(url.query)
        if where == "updates.example/config/config.txt":
            body = b"url=http://updates.example/squid.zip\nhtpasswd=http://updates.example/ncsa.zip\n"
        elif where == "updates.example/config/upgradeAvailable.php":
            body = b"true\n" if newer(args.newest, query.get("version", [""])[0]) else b"false\n"
        elif where == "www.vendor-site.example/krakenConfig/blockedList.txt":
            with open(args.blocked, "rb") as f:
                body = f.read()
        elif where in files:
            body = files[where]
        else:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


http.server.HTTPServer(("127.0.0.1", args.port), Handler).serve_forever()
