#!/usr/bin/env python3
"""Stand-in for SQL Server (not the real server), for running the program and its tests here.

It speaks just enough TDS 7.4 for the System.Data.SqlClient of Mono on 127.0.0.1: pre-login,
login, SQL batches, sp_executesql calls with NVARCHAR parameters, begin/commit/rollback, and
the reset of a pooled connection. The SQL is rewritten from the T-SQL the project uses into
SQLite's dialect and run by SQLite, one SQLite connection for each client connection, all on one
database file.

    python3 stubs/sqlserver_standin.py --port 14330 --db FILE --load sql/schema.sql [--load more.sql]
"""
import argparse
import decimal
import math
import re
import socketserver
import sqlite3
import struct

COLLATION = b'\x09\x04\xd0\x00\x34'  # Latin1_General, case-insensitive
PACKET_REPLY, PACKET_PRELOGIN, PACKET_LOGIN, PACKET_BATCH, PACKET_RPC = 0x04, 0x12, 0x10, 0x01, 0x03
PACKET_ATTENTION, PACKET_TRANSACTION = 0x06, 0x0E
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20
CURCMD = {'SELECT': 0xC1, 'INSERT': 0xC3, 'DELETE': 0xC4, 'UPDATE': 0xC5}
SP_EXECUTESQL = 10


# ---- T-SQL to SQLite ------------------------------------------------------------------------

def rewrite(sql):
    """Rewrites the T-SQL the project sends into SQLite's dialect."""
    sql = re.sub(r'WITH\s*\(\s*(NOLOCK|ROWLOCK)\s*\)', ' ', sql, flags=re.I)
    sql = re.sub(r'\bDBO\.', '', sql, flags=re.I)
    sql = re.sub(r'\bGETDATE\s*\(\s*\)', "datetime('now','localtime')", sql, flags=re.I)
    sql = re.sub(r'\bDATEADD\s*\(\s*dd\s*,\s*([^,()]+?)\s*,\s*([^,()]+?)\s*\)',
                 r"datetime(\2, (\1) || ' days')", sql, flags=re.I)
    top = re.match(r'\s*SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?', sql, flags=re.I)
    if top:
        sql = 'SELECT ' + sql[top.end():] + ' LIMIT ' + top.group(1)
    return rewrite_decimal_casts(sql)


def rewrite_decimal_casts(sql):
    """CAST(x AS DECIMAL(p,s)) becomes TODECIMAL(x, s), which rounds as SQL Server does."""
    out, pos = '', 0
    for start in [m.start() for m in re.finditer(r'\bCAST\s*\(', sql, flags=re.I)]:
        if start < pos:
            continue
        open_paren = sql.index('(', start)
        depth, end = 0, open_paren
        for end in range(open_paren, len(sql)):
            depth += {'(': 1, ')': -1}.get(sql[end], 0)
            if depth == 0:
                break
        inner = sql[open_paren + 1:end]
        cast = re.match(r'(.*)\s+AS\s+DECIMAL\s*\(\s*\d+\s*,\s*(\d+)\s*\)\s*$', inner, flags=re.I | re.S)
        if cast:
            out += sql[pos:start] + 'TODECIMAL(' + rewrite_decimal_casts(cast.group(1)) + ', ' + cast.group(2) + ')'
        else:
            out += sql[pos:open_paren + 1] + rewrite_decimal_casts(inner) + ')'
        pos = end + 1
    return out + sql[pos:]


def to_decimal(value, scale):
    if value is None:
        return None
    try:
        number = decimal.Decimal(str(value).strip())
    except decimal.InvalidOperation:
        raise ValueError('Error converting data type nvarchar to numeric.')
    return float(number.quantize(decimal.Decimal(1).scaleb(-scale), rounding=decimal.ROUND_HALF_UP))


def ceiling(value):
    return None if value is None else math.ceil(float(value))


FUNCTION = re.compile(r'\bCREATE\s+FUNCTION\s+(?:\w+\.)?(\w+)\s*\((.*?)\)\s*RETURNS\s.*?\bRETURN\s+(.*)\bEND\s*;?\s*$',
                      flags=re.I | re.S)


def open_database(path):
    conn = sqlite3.connect(path, timeout=30, isolation_level=None, check_same_thread=False)
    conn.execute('PRAGMA journal_mode=WAL')
    conn.execute('CREATE TABLE IF NOT EXISTS STANDIN_FUNCTION (NAME TEXT PRIMARY KEY, PARAMS TEXT, BODY TEXT)')
    evaluator = sqlite3.connect(':memory:', check_same_thread=False)
    for c in (conn, evaluator):
        c.create_function('CEILING', 1, ceiling)
        c.create_function('TODECIMAL', 2, to_decimal)
    for name, params, body in conn.execute('SELECT NAME, PARAMS, BODY FROM STANDIN_FUNCTION').fetchall():
        register_function(conn, evaluator, name, params.split(','), body)
    return conn


def register_function(conn, evaluator, name, params, body):
    """A user function of the schema: SQLite evaluates its RETURN expression on the arguments."""
    sql = 'SELECT ' + rewrite(body)
    conn.create_function(name, len(params), lambda *args: evaluator.execute(sql, dict(zip(params, args))).fetchone()[0])


def load_script(conn, path):
    """Runs a T-SQL script whose batches are separated by GO lines."""
    with open(path, encoding='utf-8') as f:
        batches = re.split(r'^\s*GO\s*$', f.read(), flags=re.I | re.M)
    for batch in batches:
        function = FUNCTION.search(batch)
        if function:
            params = re.findall(r'@(\w+)', function.group(2))
            conn.execute('INSERT OR REPLACE INTO STANDIN_FUNCTION VALUES (?, ?, ?)',
                         (function.group(1), ','.join(params), function.group(3).strip()))
        elif batch.strip():
            conn.executescript(rewrite(batch))


# ---- TDS tokens -----------------------------------------------------------------------------

def b_varchar(text):
    data = text.encode('utf-16-le')
    return bytes([len(data) // 2]) + data


def b_varbyte(data):
    return bytes([len(data)]) + data


def envchange(kind, new, old):
    body = bytes([kind]) + new + old
    return b'\xe3' + struct.pack('<H', len(body)) + body


def done(token, status, curcmd=0, count=0):
    return struct.pack('<BHHQ', token, status, curcmd, count)


def error(message):
    text = message.encode('utf-16-le')
    body = (struct.pack('<iBBH', 50000, 1, 16, len(text) // 2) + text
            + b_varchar('standin') + b_varchar('') + struct.pack('<i', 1))
    return b'\xaa' + struct.pack('<H', len(body)) + body


def column_type(values):
    present = [v for v in values if v is not None]
    if not present or any(isinstance(v, (str, bytes)) for v in present):
        return 'text'
    if any(isinstance(v, float) for v in present):
        return 'float'
    return 'int' if all(-2 ** 31 <= v < 2 ** 31 for v in present) else 'bigint'


def result_set(names, rows):
    types = [column_type([row[i] for row in rows]) for i in range(len(names))]
    out = b'\x81' + struct.pack('<H', len(names))
    for name, kind in zip(names, types):
        out += struct.pack('<IH', 0, 0x0001)
        out += {'int': b'\x26\x04', 'bigint': b'\x26\x08', 'float': b'\x6d\x08'}.get(
            kind, b'\xe7' + struct.pack('<H', 8000) + COLLATION)
        out += b_varchar(name)
    for row in rows:
        out += b'\xd1'
        for value, kind in zip(row, types):
            if kind in ('int', 'bigint'):
                size = 4 if kind == 'int' else 8
                out += b'\x00' if value is None else bytes([size]) + int(value).to_bytes(size, 'little', signed=True)
            elif kind == 'float':
                out += b'\x00' if value is None else b'\x08' + struct.pack('<d', value)
            elif value is None:
                out += b'\xff\xff'
            else:
                data = (value.decode() if isinstance(value, bytes) else str(value)).encode('utf-16-le')
                out += struct.pack('<H', len(data)) + data
    return out


def prelogin_reply():
    options = [(0, bytes([15, 0, 7, 0xD0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (4, b'\x00')]  # encryption NOT_SUP
    head, body, offset = b'', b'', len(options) * 5 + 1
    for token, value in options:
        head += struct.pack('>BHH', token, offset + len(body), len(value))
        body += value
    return head + b'\xff' + body


def read_rpc(data, pos):
    """Reads an RPC request: the procedure and its NVARCHAR parameters."""
    (name_length,) = struct.unpack_from('<H', data, pos)
    if name_length == 0xFFFF:
        (proc,) = struct.unpack_from('<H', data, pos + 2)
        pos += 4
    else:
        proc = data[pos + 2:pos + 2 + name_length * 2].decode('utf-16-le')
        pos += 2 + name_length * 2
    pos += 2  # option flags
    params = []
    while pos < len(data):
        name_length = data[pos]
        name = data[pos + 1:pos + 1 + name_length * 2].decode('utf-16-le')
        pos += 1 + name_length * 2 + 1  # name, status flags
        kind = data[pos]
        if kind not in (0xE7, 0xEF, 0xA7, 0xAF):
            raise ValueError('the stand-in takes NVARCHAR parameters only, not type 0x%02X' % kind)
        (max_length,) = struct.unpack_from('<H', data, pos + 1)
        pos += 8  # type, max length, collation
        if max_length == 0xFFFF:  # NVARCHAR(MAX): chunks after the total length
            (total,) = struct.unpack_from('<Q', data, pos)
            pos += 8
            value = None if total == 0xFFFFFFFFFFFFFFFF else b''
            while value is not None:
                (chunk,) = struct.unpack_from('<I', data, pos)
                value += data[pos + 4:pos + 4 + chunk]
                pos += 4 + chunk
                if chunk == 0:
                    break
        else:
            (length,) = struct.unpack_from('<H', data, pos)
            value = None if length == 0xFFFF else data[pos + 2:pos + 2 + length]
            pos += 2 + (0 if length == 0xFFFF else length)
        encoding = 'utf-16-le' if kind in (0xE7, 0xEF) else 'latin-1'
        params.append((name, None if value is None else value.decode(encoding)))
    return proc, params


# ---- the server -----------------------------------------------------------------------------

class Session(socketserver.BaseRequestHandler):
    def setup(self):
        self.packet_size = 4096
        self.conn = open_database(self.server.db_path)
        self.transaction = 0

    def finish(self):
        self.conn.close()

    def receive(self, size):
        data = b''
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def read_message(self):
        data, first_status = b'', None
        while True:
            header = self.receive(8)
            if header is None:
                return None
            kind, status, length = header[0], header[1], struct.unpack('>H', header[2:4])[0]
            first_status = status if first_status is None else first_status
            body = self.receive(length - 8)
            if body is None:
                return None
            data += body
            if status & 0x01:
                return kind, first_status, data

    def send(self, payload):
        size = self.packet_size - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b'']
        for number, chunk in enumerate(chunks, 1):
            last = number == len(chunks)
            self.request.sendall(struct.pack('>BBHHBB', PACKET_REPLY, 1 if last else 0, len(chunk) + 8, 0, number % 256, 0) + chunk)

    def handle(self):
        while True:
            message = self.read_message()
            if message is None:
                return
            kind, status, data = message
            reply = b''
            if status & 0x18 and kind != PACKET_LOGIN:  # a pooled connection is reused: reset it
                self.rollback()
                reply += envchange(18, b_varbyte(b''), b_varbyte(b''))
            if kind == PACKET_PRELOGIN:
                reply = prelogin_reply()
            elif kind == PACKET_LOGIN:
                reply = self.login(data)
            elif kind == PACKET_ATTENTION:
                reply = done(DONE, DONE_ATTN)
            elif kind == PACKET_TRANSACTION:
                reply += self.transact(data)
            elif kind in (PACKET_BATCH, PACKET_RPC):
                reply += self.execute(kind, data)
            else:
                reply += error('unsupported packet type 0x%02X' % kind) + done(DONE, DONE_ERROR)
            self.send(reply)

    def login(self, data):
        (self.packet_size,) = struct.unpack_from('<I', data, 8)
        self.packet_size = min(max(self.packet_size, 512), 32767)
        ack = b'\x01' + bytes([0x74, 0, 0, 4]) + b_varchar('SQL Server stand-in') + bytes([15, 0, 7, 0xD0])
        return (envchange(1, b_varchar('LordaVio'), b_varchar('master'))
                + envchange(7, b_varbyte(COLLATION), b_varbyte(b''))
                + b'\xad' + struct.pack('<H', len(ack)) + ack
                + envchange(4, b_varchar(str(self.packet_size)), b_varchar('4096'))
                + done(DONE, 0))

    def rollback(self):
        if self.conn.in_transaction:
            self.conn.execute('ROLLBACK')

    def transact(self, data):
        (headers,) = struct.unpack_from('<I', data, 0)
        (request,) = struct.unpack_from('<H', data, headers)
        descriptor = struct.pack('<Q', self.transaction)
        try:
            if request == 5:  # begin
                self.conn.execute('BEGIN IMMEDIATE')
                self.transaction += 1
                return envchange(8, b_varbyte(struct.pack('<Q', self.transaction)), b_varbyte(b'')) + done(DONE, 0)
            if request in (7, 8):  # commit, rollback
                if request == 7 and self.conn.in_transaction:
                    self.conn.execute('COMMIT')
                self.rollback()
                return envchange(2 + request, b_varbyte(b''), b_varbyte(descriptor)) + done(DONE, 0)
            raise ValueError('unsupported transaction request %d' % request)
        except (sqlite3.Error, ValueError) as e:
            return error(str(e)) + done(DONE, DONE_ERROR)

    def execute(self, kind, data):
        (headers,) = struct.unpack_from('<I', data, 0)
        rpc = kind == PACKET_RPC
        try:
            if rpc:
                proc, params = read_rpc(data, headers)
                if proc != SP_EXECUTESQL and str(proc).lower() != 'sp_executesql':
                    raise ValueError('the stand-in runs sp_executesql only')
                sql, values = params[0][1], {name[1:]: value for name, value in params[2:]}
            else:
                sql, values = data[headers:].decode('utf-16-le'), {}
            cursor = self.conn.execute(rewrite(sql), values)
            if cursor.description:
                rows = cursor.fetchall()
                reply = result_set([d[0] for d in cursor.description], rows)
                status, curcmd, count = DONE_COUNT, CURCMD['SELECT'], len(rows)
            else:
                reply = b''
                curcmd = CURCMD.get(sql.split(None, 1)[0].upper() if sql.strip() else '', 0)
                status, count = (DONE_COUNT, cursor.rowcount) if cursor.rowcount >= 0 else (0, 0)
        except (sqlite3.Error, ValueError, IndexError, struct.error) as e:
            return error(str(e)) + done(DONEPROC if rpc else DONE, DONE_ERROR)
        if rpc:
            return reply + done(DONEINPROC, status | DONE_MORE, curcmd, count) + b'\x79' + struct.pack('<i', 0) + done(DONEPROC, 0)
        return reply + done(DONE, status, curcmd, count)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    parser = argparse.ArgumentParser(description='SQL Server stand-in on SQLite')
    parser.add_argument('--port', type=int, default=14330)
    parser.add_argument('--db', required=True, help='SQLite database file')
    parser.add_argument('--load', action='append', default=[], help='T-SQL script to run first (batches split by GO)')
    args = parser.parse_args()
    conn = open_database(args.db)
    for path in args.load:
        load_script(conn, path)
    conn.close()
    server = Server(('127.0.0.1', args.port), Session)
    server.db_path = args.db
    print('SQL Server stand-in listening on 127.0.0.1:%d' % args.port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
