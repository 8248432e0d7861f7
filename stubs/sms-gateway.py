#!/usr/bin/env python3
"""Stand-in for the SMS gateway that Tool/IdentifyMsg.cs (Identifycl2009Service) posts identify
codes to. It takes the same form POST (account, pswd, mobile, msg), checks the account and the
password against its own settings below, appends "<mobile> <msg>" as one line to the outbox file
instead of sending a text message, and answers "<time>,<status>": 0 sent, 101 no such account,
102 wrong password.

    python3 stubs/sms-gateway.py <outbox file> [port]

The port must be the one that the SMSURL setting in src/Web.config names (8090).
"""
import sys
import time
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs

ACCOUNT = 'community'
PASSWORD = 'community-sms'
OUTBOX = sys.argv[1]
PORT = int(sys.argv[2]) if len(sys.argv) > 2 else 8090


class Gateway(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0))).decode('utf-8')
        form = {k: v[0] for k, v in parse_qs(body, keep_blank_values=True).items()}
        if form.get('account') != ACCOUNT:
            status = 101
        elif form.get('pswd') != PASSWORD:
            status = 102
        else:
            with open(OUTBOX, 'a', encoding='utf-8') as outbox:
                outbox.write('%s %s\n' % (form.get('mobile', ''), form.get('msg', '')))
            status = 0
        answer = ('%s,%d\n' % (time.strftime('%Y%m%d%H%M%S'), status)).encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain; charset=utf-8')
        self.send_header('Content-Length', str(len(answer)))
        self.end_headers()
        self.wfile.write(answer)

    def log_message(self, format, *args):
        pass


HTTPServer(('127.0.0.1', PORT), Gateway).serve_forever()
