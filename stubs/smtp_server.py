#!/usr/bin/python3
# Stand-in SMTP server for this machine, on Debian's python3-aiosmtpd: 127.0.0.1 on the port of the
# settings file it is given, with STARTTLS (a self-signed certificate for localhost, made once and
# trusted for Mono at start) and a login that accepts only that file's sender address and password.
# Each message it receives is stored in the Maildir folder it is given.
# Usage: /usr/bin/python3 stubs/smtp_server.py SETTINGS.stt MAILDIR
import os, ssl, subprocess, sys, time
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

settings, maildir = sys.argv[1], sys.argv[2]
with open(settings) as f:
	user, password, host, port = [f.readline().strip() for line in range(4)]

# One certificate is made and kept: Mono's store keeps one certificate for each subject
folder = os.path.expanduser("~/.local/share/mailer-smtp-stub")
cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
if not os.path.exists(cert):
	os.makedirs(folder, exist_ok=True)
	subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650",
		"-subj", "/CN=localhost", "-addext", "subjectAltName=DNS:localhost",
		"-keyout", key, "-out", cert], check=True, capture_output=True)
subprocess.run(["cert-sync", "--user", cert], check=True, capture_output=True)
ctx = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
ctx.load_cert_chain(cert, key)
# Mono's TLS needs the old signature algorithms
ctx.set_ciphers("DEFAULT:@SECLEVEL=0")

def authenticator(server, session, envelope, mechanism, auth_data):
	ok = auth_data.login.decode() == user and auth_data.password.decode() == password
	return AuthResult(success=ok, handled=False)

controller = Controller(Mailbox(maildir), hostname="127.0.0.1", port=int(port), tls_context=ctx,
	require_starttls=True, authenticator=authenticator, auth_required=True)
controller.start()
print("listening on 127.0.0.1:" + port, flush=True)
try:
	while True:
		time.sleep(3600)
except KeyboardInterrupt:
	controller.stop()
