# The mail server that SMTPSettings and a page's session name, standing in for the mail provider: aiosmtpd keeps each
# mail as a file in MAILDIR/new. Port 25 takes mail as it comes (System.Web.Mail sends so); a client that has started
# TLS signs in before it sends (System.Net.Mail with EnableSsl and credentials), as a provider's submission server
# asks. Any user name and password signs in: the provider's accounts are not rebuilt.
#   python3 server.py HOST CERTFILE KEYFILE MAILDIR
import asyncio
import ssl
import sys

from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import SMTP, AuthResult


class Handler(Mailbox):
    async def handle_MAIL(self, server, session, envelope, address, mail_options):
        if session.ssl is not None and not session.authenticated:
            return "530 5.7.0 Authentication required"
        envelope.mail_from = address
        envelope.mail_options.extend(mail_options)
        return "250 OK"


host, certfile, keyfile, maildir = sys.argv[1:]
context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
context.load_cert_chain(certfile, keyfile)
loop = asyncio.new_event_loop()
loop.run_until_complete(loop.create_server(lambda: SMTP(Handler(maildir), tls_context=context,
    authenticator=lambda server, session, envelope, mechanism, data: AuthResult(success=True)), host, 25))
loop.run_forever()
