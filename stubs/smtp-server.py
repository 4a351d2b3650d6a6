#!/usr/bin/env python3
"""Stand-in for the local SMTP service that System.Web.Mail.SmtpMail sends to (Mono's: localhost,
port 25). Listens on 127.0.0.1 only and keeps each message it receives, with its envelope, as a
file DIR/<n>.eml.
Usage: smtp-server.py DIR [--port 25]"""
import argparse, os, socketserver

parser = argparse.ArgumentParser()
parser.add_argument("dir")
parser.add_argument("--port", type=int, default=25)
args = parser.parse_args()
os.makedirs(args.dir, exist_ok=True)


class Session(socketserver.StreamRequestHandler):
    def reply(self, line):
        self.wfile.write(line.encode() + b"\r\n")

    def handle(self):
        self.reply("220 localhost SMTP stand-in")
        sender, recipients = "", []
        for raw in self.rfile:
            command = raw.decode("latin-1").rstrip("\r\n")
            verb = command[:4].upper()
            if verb in ("HELO", "EHLO"):
                self.reply("250 localhost")
            elif verb == "MAIL":
                sender, recipients = command[10:].strip(), []
                self.reply("250 OK")
            elif verb == "RCPT":
                recipients.append(command[8:].strip())
                self.reply("250 OK")
            elif verb == "DATA":
                self.reply("354 End data with <CR><LF>.<CR><LF>")
                lines = []
                for line in self.rfile:
                    if line.rstrip(b"\r\n") == b".":
                        break
                    lines.append(line[1:] if line.startswith(b"..") else line)
                name = os.path.join(args.dir, "%d.eml" % len(os.listdir(args.dir)))
                with open(name, "wb") as f:
                    f.write(("X-Envelope-From: %s\r\nX-Envelope-To: %s\r\n" % (sender, ", ".join(recipients))).encode())
                    f.writelines(lines)
                self.reply("250 OK")
            elif verb == "QUIT":
                self.reply("221 Bye")
                return
            else:
                self.reply("250 OK")


socketserver.TCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(("127.0.0.1", args.port), Session).serve_forever()
