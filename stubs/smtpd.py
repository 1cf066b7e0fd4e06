#!/usr/bin/python3
"""Stand-in for an SMTP server (none can be had here), on python3-aiosmtpd: localhost:587 with
STARTTLS (the certificate that start.sh makes) and AUTH, which takes any password. It writes each
message it receives, with its envelope's recipients, to a file in /tmp/sqla-mail."""
import os, ssl, time, uuid
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import SMTP, AuthResult

FOLDER = '/tmp/sqla-mail'
SMTP.line_length_limit = 1 << 20  # as common servers do, it takes lines past RFC 5321's 1000 characters


class Handler:
    async def handle_DATA(self, server, session, envelope):
        os.makedirs(FOLDER, exist_ok=True)
        with open(os.path.join(FOLDER, uuid.uuid4().hex + '.eml'), 'wb') as f:
            f.write(('X-Envelope-To: ' + ', '.join(envelope.rcpt_tos) + '\r\n').encode() + envelope.original_content)
        return '250 OK'


ctx = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
ctx.load_cert_chain('/etc/sqla-smtp/cert.pem', '/etc/sqla-smtp/key.pem')
ctx.set_ciphers('DEFAULT:@SECLEVEL=0')
ctx.minimum_version = ssl.TLSVersion.TLSv1
Controller(Handler(), hostname='127.0.0.1', port=587, tls_context=ctx, require_starttls=True,
           authenticator=lambda *args: AuthResult(success=True)).start()
while True:
    time.sleep(3600)
