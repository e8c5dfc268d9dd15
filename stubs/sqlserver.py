#!/usr/bin/env python3
"""SQL Server stand-in for running the site here (SQL Server can't be had): a TDS server on
127.0.0.1:1433 that accepts any login and runs each parameterised query (sp_executesql RPC)
on an in-memory SQLite database loaded from the SQL scripts named on the command line."""
import socketserver, sqlite3, struct, sys

db = sqlite3.connect(':memory:', check_same_thread=False)
for script in sys.argv[1:]:
    db.executescript(open(script).read())
NVARCHAR = b'\xe7\x40\x1f\x09\x04\xd0\x00\x34'


def text(s):
    return bytes([len(s)]) + s.encode('utf-16le')


def done(rows):
    return struct.pack('<BHHQ', 0xFD, 0x10, 0, rows)


def cell(b):
    return struct.pack('<H', len(b)) + b


def query(data):
    p = struct.unpack_from('<I', data)[0] + 6
    values = []
    while p < len(data):
        name = data[p + 1:p + 1 + 2 * data[p]].decode('utf-16le')
        p += 2 + 2 * data[p] + len(NVARCHAR)
        size = struct.unpack_from('<H', data, p)[0]
        values.append((name[1:], data[p + 2:p + 2 + size].decode('utf-16le')))
        p += 2 + size
    cursor = db.execute(values[0][1], dict(values[2:]))
    rows = cursor.fetchall()
    out = struct.pack('<BH', 0x81, len(cursor.description))
    out += b''.join(struct.pack('<IH', 0, 1) + NVARCHAR + text(c[0]) for c in cursor.description)
    for row in rows:
        out += b'\xd1' + b''.join(b'\xff\xff' if v is None else cell(str(v).encode('utf-16le')) for v in row)
    return out + done(len(rows))


class Connection(socketserver.StreamRequestHandler):
    def handle(self):
        while True:
            data, status = b'', 0
            while not status & 1:
                header = self.rfile.read(8)
                if len(header) < 8:
                    return
                kind, status, size = struct.unpack('>BBH', header[:4])
                data += self.rfile.read(size - 8)
            if kind == 0x12:
                out = bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 14, 0, 0, 0, 0, 0, 2])
            elif kind == 0x10:
                ack = b'\x01\x74\x00\x00\x04' + text('stub') + b'\x0e\x00\x00\x00'
                out = b'\xe3\x08\x00\x07\x05' + NVARCHAR[3:] + b'\x00' + struct.pack('<BH', 0xAD, len(ack)) + ack + done(0)
            else:
                out = query(data)
            self.wfile.write(struct.pack('>BBHHBB', 4, 1, len(out) + 8, 0, 1, 0) + out)


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Connection).serve_forever()
