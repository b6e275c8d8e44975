#!/usr/bin/env python3
"""SQL Server 替身 (stand-in): not SQL Server, a small TDS server on 127.0.0.1 that runs SQL on SQLite.

It answers what Mono's System.Data.SqlClient asks of FENLANIX.Class's SQLExpress and no more:
PRELOGIN (encryption not supported), LOGIN7 (LOGINACK and ENVCHANGE, any user and password),
SQL batches run statement by statement on SQLite (so in SQLite's dialect) and answered with
COLMETADATA, ROW and DONE, the transaction manager's begin, commit and rollback, and SQLite's
errors as ERROR tokens. Every connection shares one SQLite file.

	python3 stubs/tds_server.py [PORT, 1433] [SQLite file, a new temporary one]
"""
import socketserver, sqlite3, struct, sys, tempfile

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 1433
DB = sys.argv[2] if len(sys.argv) > 2 else tempfile.mkstemp(suffix='.sqlite')[1]
PACKET = 4096
COLLATION = b'\x09\x04\xd0\x00\x34'	# Latin1_General_CI_AS

def b_varchar(s): return bytes([len(s)]) + s.encode('utf-16-le')
def us_varchar(s): return struct.pack('<H', len(s)) + s.encode('utf-16-le')
def b_varbyte(b): return bytes([len(b)]) + b
def token(kind, body): return bytes([kind]) + struct.pack('<H', len(body)) + body
def envchange(kind, new, old): return token(0xe3, bytes([kind]) + new + old)
def done(status, count=0, command=0): return struct.pack('<BHHQ', 0xfd, status, command, count)
def error(message):
	return token(0xaa, struct.pack('<iBB', 50000, 1, 16) + us_varchar(message) + b_varchar('sqlite') + b_varchar('') + struct.pack('<i', 1))

def prelogin():
	options = [(0, b'\x0b\x00\x00\x00\x00\x00'), (1, b'\x02'), (2, b'\x00'), (4, b'\x00')]	# VERSION, ENCRYPTION: not supported, INSTOPT, MARS
	head, body, start = b'', b'', 5 * len(options) + 1
	for kind, value in options:
		head += struct.pack('>BHH', kind, start + len(body), len(value))
		body += value
	return head + b'\xff' + body

def login():
	ack = token(0xad, b'\x01\x74\x00\x00\x04' + b_varchar('SQLite TDS stand-in') + b'\x0b\x00\x00\x00')	# TDS 7.4
	return (envchange(1, b_varchar('master'), b_varchar('master')) + envchange(2, b_varchar('us_english'), b'\x00')
		+ envchange(7, b_varbyte(COLLATION), b'\x00') + ack + envchange(4, b_varchar(str(PACKET)), b_varchar(str(PACKET))) + done(0))

def statements(sql):
	part = ''
	for piece in sql.split(';'):
		part += piece + ';'
		if sqlite3.complete_statement(part):
			if part.strip(' \t\r\n;'): yield part
			part = ''
	if part.strip(' \t\r\n;'): yield part

def result(description, rows):
	kinds = []
	for i in range(len(description)):
		values = [row[i] for row in rows if row[i] is not None]
		kinds.append('i' if values and all(type(v) is int for v in values) else 'f' if values and all(type(v) in (int, float) for v in values) else 's')
	out = struct.pack('<BH', 0x81, len(description))
	for column, kind in zip(description, kinds):
		out += struct.pack('<IH', 0, 1) + {'i': b'\x26\x08', 'f': b'\x6d\x08', 's': b'\xe7\x40\x1f' + COLLATION}[kind] + b_varchar(column[0])
	for row in rows:
		out += b'\xd1'
		for value, kind in zip(row, kinds):
			if value is None: out += b'\xff\xff' if kind == 's' else b'\x00'
			elif kind == 'i': out += b'\x08' + struct.pack('<q', value)
			elif kind == 'f': out += b'\x08' + struct.pack('<d', value)
			else: out += struct.pack('<H', len(str(value)) * 2) + str(value).encode('utf-16-le')
	return out + done(0x11, len(rows), 0xc1)

def batch(db, sql):
	out = b''
	for statement in statements(sql):
		try:
			cursor = db.execute(statement)
			rows = cursor.fetchall()
		except sqlite3.Error as e:
			return out + error(str(e)) + done(0x02)
		if cursor.description: out += result(cursor.description, rows)
		else: out += done(0x11, cursor.rowcount) if cursor.rowcount >= 0 else done(0x01)
	return out + done(0)

def transaction(db, request, descriptor):
	try:
		if request == 5:	# TM_BEGIN_XACT
			db.execute('BEGIN')
			return envchange(8, b_varbyte(descriptor), b'\x00') + done(0)
		if request in (7, 8):	# TM_COMMIT_XACT, TM_ROLLBACK_XACT
			db.execute('COMMIT' if request == 7 else 'ROLLBACK')
			return envchange(9 if request == 7 else 10, b'\x00', b_varbyte(descriptor)) + done(0)
		return done(0)
	except sqlite3.Error as e:
		return error(str(e)) + done(0x02)

class Client(socketserver.BaseRequestHandler):
	def receive(self, size):
		data = b''
		while len(data) < size:
			chunk = self.request.recv(size - len(data))
			if not chunk: raise EOFError
			data += chunk
		return data

	def message(self):
		data = b''
		while True:
			kind, status, length = struct.unpack('>BBH', self.receive(8)[:4])
			data += self.receive(length - 8)
			if status & 1: return kind, data

	def send(self, data):
		step = PACKET - 8
		for start in range(0, max(len(data), 1), step):
			last = start + step >= len(data)
			self.request.sendall(struct.pack('>BBHHBB', 4, 1 if last else 0, len(data[start:start + step]) + 8, 0, 1, 0) + data[start:start + step])

	def handle(self):
		db = sqlite3.connect(DB, isolation_level=None, timeout=5)
		transactions = 0
		try:
			while True:
				kind, data = self.message()
				if kind == 0x12: self.send(prelogin())
				elif kind == 0x10: self.send(login())
				elif kind == 0x01: self.send(batch(db, data[struct.unpack_from('<I', data)[0]:].decode('utf-16-le')))
				elif kind == 0x0e:
					if not db.in_transaction: transactions += 1
					self.send(transaction(db, struct.unpack_from('<H', data, struct.unpack_from('<I', data)[0])[0], struct.pack('<Q', transactions)))
				elif kind == 0x06: self.send(done(0x20))	# attention
				else: self.send(error('the stand-in runs SQL batches only') + done(0x02))
		except (EOFError, ConnectionError):
			pass
		finally:
			db.close()

socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer.daemon_threads = True
with socketserver.ThreadingTCPServer(('127.0.0.1', PORT), Client) as server:
	server.serve_forever()
