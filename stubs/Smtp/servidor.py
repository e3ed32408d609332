# Stand-in for the support e-mail's SMTP server: starts Debian's python3-aiosmtpd (not written here)
# as a submission server, which requires STARTTLS and then AUTH with the one account it is given;
# each message becomes a file in the maildir it is given.
# python3 servidor.py <host:port> <maildir> <certificado> <chave> <usuario> <senha>
import asyncio
import ssl
import sys

from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import SMTP, AuthResult, LoginPassword

endereco, pasta, certificado, chave, usuario, senha = sys.argv[1:]
host, porta = endereco.rsplit(":", 1)
contexto = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
contexto.load_cert_chain(certificado, chave)
# Mono's SmtpClient asks for TLS 1.0 (SslProtocols.Default), which OpenSSL 3 allows only at level 0
contexto.set_ciphers("DEFAULT:@SECLEVEL=0")
conta = LoginPassword(usuario.encode(), senha.encode())


def autenticar(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=auth_data == conta)


loop = asyncio.new_event_loop()
loop.run_until_complete(loop.create_server(
    lambda: SMTP(Mailbox(pasta), tls_context=contexto, require_starttls=True,
                 authenticator=autenticar, auth_required=True),
    host, int(porta)))
loop.run_forever()
