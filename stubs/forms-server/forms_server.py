#!/usr/bin/env python3
"""Stand-in for the forms server / web portal that RegisterAPI talks to.

A small HTTP(S) server with the endpoints RegisterAPI calls. It signs users in (any non-empty
user name and password; empty ones are refused as the real server refuses them), keeps every
document, referral, medical record, appointment and sync report it receives in
<data>/received.jsonl, and serves patient data requests from <data>/requests/<id>.json.
It is a licence server stand-in: every licence answer (is_licensed) is false.

    python3 forms_server.py --port 8443 --data DIR [--cert CERT --key KEY]
"""
import argparse
import json
import os
import re
import secrets
import ssl
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse

TOKENS = {}  # token -> e-mail
SETTINGS = {"doc_types": []}
LOCK = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    data_dir = "."

    def log_message(self, fmt, *args):
        pass

    def answer(self, status, body=None):
        payload = b"" if body is None else json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def body(self):
        length = int(self.headers.get("Content-Length") or 0)
        return self.rfile.read(length).decode("utf-8") if length else ""

    def user(self):
        header = self.headers.get("Authorization") or ""
        return TOKENS.get(header[len("Token "):]) if header.startswith("Token ") else None

    def keep(self, kind, user, content):
        with LOCK, open(os.path.join(self.data_dir, "received.jsonl"), "a") as received:
            received.write(json.dumps({"kind": kind, "user": user, "path": self.path, "body": content}) + "\n")

    def do_POST(self):
        path = urlparse(self.path).path
        content = self.body()
        if path == "/api/auth/login/":
            credentials = json.loads(content or "{}")
            if not credentials.get("username") or not credentials.get("password"):
                return self.answer(400, {"non_field_errors": ["Unable to log in with provided credentials."]})
            token = secrets.token_hex(20)
            TOKENS[token] = credentials["username"]
            return self.answer(200, {"token": token, "device": credentials.get("device"), "expiry": "2099-01-01T00:00:00Z"})
        user = self.user()
        if user is None:
            return self.answer(401, {"detail": "Invalid token."})
        if path == "/api/auth/logout/":
            TOKENS.pop(self.headers["Authorization"][len("Token "):], None)
            return self.answer(204)
        kinds = {"/api/documents/pats/": "medical_history", "/api/documents/referrals/": "referrals",
                 "/api/clients/": "medical_data", "/api/appointments/": "appointments"}
        if path in kinds:
            self.keep(kinds[path], user, content)
            return self.answer(201 if path == "/api/appointments/" else 200, {"message": "Received."})
        if re.fullmatch(r"/api/(clients|requests)/[^/]+/synced/", path):
            self.keep("synced", user, content)
            return self.answer(200, {"message": "Synced."})
        self.answer(404, {"detail": "Not found."})

    def do_GET(self):
        path = urlparse(self.path).path
        user = self.user()
        if user is None:
            return self.answer(401, {"detail": "Invalid token."})
        if path == "/api/accounts/check/":
            return self.answer(200, {"id": user, "email": user, "is_licensed": False})
        if path == "/api/accounts/myprofile/":
            return self.answer(200, {"email": user, "company": "Practice", "address": "", "practice_software": "", "is_licensed": False})
        if path == "/api/settings/mysettings/":
            return self.answer(200, SETTINGS)
        match = re.fullmatch(r"/api/requests/([^/]+)/pat/", path)
        if match:
            request_file = os.path.join(self.data_dir, "requests", match.group(1) + ".json")
            if os.path.exists(request_file):
                with open(request_file) as f:
                    return self.answer(200, json.load(f))
        self.answer(404, {"detail": "Not found."})

    def do_PATCH(self):
        if self.user() is None:
            return self.answer(401, {"detail": "Invalid token."})
        if urlparse(self.path).path != "/api/settings/mysettings/":
            return self.answer(404, {"detail": "Not found."})
        SETTINGS.update(json.loads(self.body() or "{}"))
        self.keep("settings", self.user(), json.dumps(SETTINGS))
        self.answer(200, SETTINGS)


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=443)
    parser.add_argument("--data", default=".")
    parser.add_argument("--cert")
    parser.add_argument("--key")
    args = parser.parse_args()
    os.makedirs(args.data, exist_ok=True)
    Handler.data_dir = args.data
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    if args.cert:
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(args.cert, args.key)
        server.socket = context.wrap_socket(server.socket, server_side=True)
    print("forms server listening on", server.server_address, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
