#!/usr/bin/env python3
"""Stand-in for the WES service that TenantService.AddTenantsFromExcelSheet posts new tenants to.

POST /api/TenantSettings/AddTenantCreationDefaultValues with a bearer token is accepted (401 without
one) and kept; GET /received answers with everything kept so far: [{"token": ..., "tenants": [...]}].

Usage: wes_service.py [port=5090]
"""
import json
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 5090
received = []
lock = threading.Lock()


class WesStandIn(BaseHTTPRequestHandler):
    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        if self.path != '/api/TenantSettings/AddTenantCreationDefaultValues':
            return self.answer(404, {'message': 'not found'})
        authorization = self.headers.get('Authorization', '')
        if not authorization.startswith('Bearer ') or not authorization[7:].strip():
            return self.answer(401, {'message': 'bearer token required'})
        body = json.loads(self.rfile.read(int(self.headers.get('Content-Length', 0))) or b'{}')
        with lock:
            received.append({'token': authorization[7:].strip(), 'tenants': body.get('tenants', [])})
        self.answer(200, {'code': 1, 'message': 'Success'})

    def do_GET(self):
        if self.path != '/received':
            return self.answer(404, {'message': 'not found'})
        with lock:
            self.answer(200, received)

    def log_message(self, *args):
        pass


if __name__ == '__main__':
    ThreadingHTTPServer(('127.0.0.1', PORT), WesStandIn).serve_forever()
