#!/usr/bin/env python3
"""classic ASP 替身 (stand-in): not IIS nor classic ASP, a small HTTP server on 127.0.0.1 that plays the
classic ASP page (log_in.asp) of which FENLANIX.Class.ASP asks the visitor's session variables.

Sessions are keyed by an ASPSESSIONID cookie that it issues. The form or query fields of a request
(as a login posts acc_no, acc_name, u_password, BIG5-encoded as a classic ASP page's form is) are
stored in the caller's session; a request with ?SessionVar=NAME answers that session's value,
BIG5-encoded, and an empty page for an unknown session or name. Any .asp path is the same page.

	python3 stubs/asp_session.py [PORT, 8082]
"""
import http.server, sys, urllib.parse, uuid
from http.cookies import SimpleCookie

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8082
sessions = {}

class Page(http.server.BaseHTTPRequestHandler):
	def do_GET(self): self.answer('')
	def do_POST(self): self.answer(self.rfile.read(int(self.headers.get('Content-Length', 0))).decode('latin-1'))

	def answer(self, form):
		fields = urllib.parse.parse_qs(urllib.parse.urlsplit(self.path).query + '&' + form, encoding='big5')
		cookies = SimpleCookie(self.headers.get('Cookie', ''))
		key = next((c.value for name, c in cookies.items() if name.startswith('ASPSESSIONID') and c.value in sessions), None)
		issued = None
		if 'SessionVar' in fields:
			text = sessions.get(key, {}).get(fields['SessionVar'][0], '')
		else:
			if key is None:
				key = issued = uuid.uuid4().hex.upper()[:24]
				sessions[key] = {}
			sessions[key].update((name, values[0]) for name, values in fields.items())
			text = ''
		data = text.encode('big5')
		self.send_response(200)
		if issued: self.send_header('Set-Cookie', 'ASPSESSIONIDFENLANIX=' + issued + '; path=/')
		self.send_header('Content-Type', 'text/html; charset=big5')
		self.send_header('Content-Length', str(len(data)))
		self.end_headers()
		self.wfile.write(data)

http.server.ThreadingHTTPServer(('127.0.0.1', PORT), Page).serve_forever()
