#!/usr/bin/env python3
"""Stand-in for the SMTP server that EmailService sends through: a small SMTP sink that accepts
every message and keeps each one as a file, <dir>/<n>.eml.

Usage: smtp_sink.py [port=2525] [dir=stubs/mail]
"""
import itertools
import os
import socketserver
import sys

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 2525
DIR = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(__file__), 'mail')
os.makedirs(DIR, exist_ok=True)
numbers = itertools.count(len(os.listdir(DIR)) + 1)


class SmtpSession(socketserver.StreamRequestHandler):
    def reply(self, *lines):
        for i, line in enumerate(lines):
            separator = ' ' if i == len(lines) - 1 else '-'
            self.wfile.write(f'{line[:3]}{separator}{line[4:]}\r\n'.encode())

    def handle(self):
        self.reply('220 smtp-sink ready')
        while True:
            line = self.rfile.readline()
            if not line:
                return
            verb = line.decode('utf-8', 'replace').strip()[:4].upper()
            if verb == 'EHLO':
                self.reply('250 smtp-sink', '250 8BITMIME')
            elif verb in ('HELO', 'MAIL', 'RCPT', 'RSET', 'NOOP'):
                self.reply('250 OK')
            elif verb == 'DATA':
                self.reply('354 End data with <CR><LF>.<CR><LF>')
                self.keep_message()
                self.reply('250 OK kept')
            elif verb == 'QUIT':
                self.reply('221 Bye')
                return
            else:
                self.reply('502 Command not implemented')

    def keep_message(self):
        lines = []
        while True:
            line = self.rfile.readline()
            if not line or line.rstrip(b'\r\n') == b'.':
                break
            lines.append(line[1:] if line.startswith(b'..') else line)
        path = os.path.join(DIR, f'{next(numbers):05d}.eml')
        with open(path + '.part', 'wb') as message:
            message.write(b''.join(lines))
        os.replace(path + '.part', path)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == '__main__':
    with Server(('127.0.0.1', PORT), SmtpSession) as server:
        server.serve_forever()
