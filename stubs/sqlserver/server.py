#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server: a small TDS 7.4 server on 127.0.0.1:1433 that hands each
statement to SQLite. It is a plain test double, not SQL Server.

It speaks what System.Data.SqlClient sends: PRELOGIN (answered with "encryption not supported"),
LOGIN7 (any login is accepted), SQL batches and RPC calls of sp_executesql with their parameters.
Each statement runs in one in-memory SQLite database (SQL Server's @name parameters are SQLite's
too), loaded at start with the schema files given on the command line. The answers are TDS tokens:
row counts, result sets (column metadata and rows) and errors.
"""
import socketserver, sqlite3, struct, sys, threading

PRELOGIN, LOGIN7, SQL_BATCH, RPC, ATTENTION, REPLY = 0x12, 0x10, 0x01, 0x03, 0x06, 0x04
SP_EXECUTESQL = 10
NVARCHAR, NCHAR, VARCHAR, INTN, BIGINT, INT, BITN = 0xE7, 0xEF, 0xA7, 0x26, 0x7F, 0x38, 0x68
COLLATION = b"\x09\x04\xd0\x00\x34"  # Latin1_General_CI_AS

DB = sqlite3.connect(":memory:", check_same_thread=False, isolation_level=None)
LOCK = threading.Lock()


def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(text)]) + data


def us_varchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def done(token, status, count, curcmd=0):
    return struct.pack("<BHHQ", token, status, curcmd, count)


def error(number, message):
    body = struct.pack("<iBB", number, 1, 16) + us_varchar(message) + b_varchar("sqlserver-stand-in") + b_varchar("") + struct.pack("<i", 1)
    return struct.pack("<BH", 0xAA, len(body)) + body


def result_set(description, rows):
    """COLMETADATA and ROW tokens: integer columns as BIGINT (INTN 8), the others as NVARCHAR."""
    kinds = []
    for i in range(len(description)):
        values = [row[i] for row in rows if row[i] is not None]
        kinds.append("int" if values and all(isinstance(v, int) for v in values) else "text")
    out = struct.pack("<BH", 0x81, len(description))
    for (name, *_), kind in zip(description, kinds):
        out += struct.pack("<IH", 0, 0x0009)  # user type; flags: nullable, updatable unknown
        out += bytes([INTN, 8]) if kind == "int" else bytes([NVARCHAR]) + struct.pack("<H", 8000) + COLLATION
        out += b_varchar(name)
    for row in rows:
        out += b"\xd1"
        for value, kind in zip(row, kinds):
            if value is None:
                out += b"\x00" if kind == "int" else b"\xff\xff"
            elif kind == "int":
                out += b"\x08" + struct.pack("<q", value)
            else:
                data = str(value).encode("utf-16-le")
                out += struct.pack("<H", len(data)) + data
    return out


def execute(sql, params, final_token):
    """Runs one statement; returns its tokens ending with a DONE (or DONEINPROC) token."""
    with LOCK:
        try:
            cursor = DB.execute(sql, params)
            rows = cursor.fetchall()
        except sqlite3.Error as failure:
            return error(50000, str(failure)) + done(final_token, 0x0002, 0)
        if cursor.description:
            return result_set(cursor.description, rows) + done(final_token, 0x0010, len(rows), 0xC1)
        return done(final_token, 0x0010, max(cursor.rowcount, 0))


class Reader:
    def __init__(self, data):
        self.data, self.pos = data, 0

    def take(self, count):
        chunk = self.data[self.pos:self.pos + count]
        self.pos += count
        return chunk

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))

    def skip_all_headers(self):
        total, = struct.unpack("<I", self.data[self.pos:self.pos + 4])
        self.pos += total

    def value(self):
        """A parameter's TYPE_INFO and value, as a Python value."""
        kind, = self.unpack("<B")
        if kind in (NVARCHAR, NCHAR, VARCHAR):
            size, = self.unpack("<H")
            self.take(5)
            if size == 0xFFFF:  # (max): partially length-prefixed chunks
                total, = self.unpack("<Q")
                if total == 0xFFFFFFFFFFFFFFFF:
                    return None
                data = b""
                while True:
                    length, = self.unpack("<I")
                    if length == 0:
                        break
                    data += self.take(length)
            else:
                length, = self.unpack("<H")
                if length == 0xFFFF:
                    return None
                data = self.take(length)
            return data.decode("utf-16-le" if kind != VARCHAR else "latin-1")
        if kind in (INTN, BITN):
            self.take(1)
            length, = self.unpack("<B")
            return int.from_bytes(self.take(length), "little", signed=kind == INTN) if length else None
        if kind in (INT, BIGINT):
            return int.from_bytes(self.take(4 if kind == INT else 8), "little", signed=True)
        raise ValueError("parameter type 0x%02x is not supported" % kind)


class Handler(socketserver.BaseRequestHandler):
    def receive(self):
        """One message (all its packets): returns (type, payload), or (None, None) at the end."""
        payload, kind = b"", None
        while True:
            header = self.read(8)
            if not header:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            payload += self.read(length - 8)
            if status & 0x01:
                return kind, payload

    def read(self, count):
        data = b""
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                return b""
            data += chunk
        return data

    def send(self, payload, kind=REPLY):
        size, packet_id = 4096 - 8, 1
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for i, chunk in enumerate(chunks):
            last = i == len(chunks) - 1
            self.request.sendall(struct.pack(">BBHHBB", kind, 0x01 if last else 0x00, len(chunk) + 8, 0, packet_id % 256, 0) + chunk)
            packet_id += 1

    def handle(self):
        while True:
            kind, payload = self.receive()
            if kind is None:
                return
            if kind == PRELOGIN:
                self.send(self.prelogin())
            elif kind == LOGIN7:
                ack = struct.pack("<B", 1) + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar("SQL Server stand-in") + bytes([16, 0, 0, 0])
                collation = b"\x07" + bytes([len(COLLATION)]) + COLLATION + b"\x00"  # ENVCHANGE: the default collation
                self.send(struct.pack("<BH", 0xE3, len(collation)) + collation + struct.pack("<BH", 0xAD, len(ack)) + ack + done(0xFD, 0, 0))
            elif kind == SQL_BATCH:
                reader = Reader(payload)
                reader.skip_all_headers()
                self.send(execute(payload[reader.pos:].decode("utf-16-le"), {}, 0xFD))
            elif kind == RPC:
                self.send(self.rpc(payload))
            elif kind == ATTENTION:
                self.send(done(0xFD, 0x0020, 0))
            else:
                self.send(error(50000, "message type 0x%02x is not supported" % kind) + done(0xFD, 0x0002, 0))

    def prelogin(self):
        options = [(0x00, bytes([16, 0, 0, 0, 0, 0])), (0x01, b"\x02"), (0x02, b"\x00"), (0x03, b""), (0x04, b"\x00")]
        offset, head, body = 5 * len(options) + 1, b"", b""
        for token, data in options:
            head += struct.pack(">BHH", token, offset + len(body), len(data))
            body += data
        return head + b"\xff" + body

    def rpc(self, payload):
        reader = Reader(payload)
        reader.skip_all_headers()
        name_length, = reader.unpack("<H")
        proc_id = reader.unpack("<H")[0] if name_length == 0xFFFF else reader.take(name_length * 2).decode("utf-16-le")
        reader.unpack("<H")  # option flags
        positional, named = [], {}
        while reader.pos < len(payload):
            name = reader.take(reader.unpack("<B")[0] * 2).decode("utf-16-le")
            reader.unpack("<B")  # status flags
            value = reader.value()
            if name:
                named[name.lstrip("@")] = value
            else:
                positional.append(value)
        if proc_id != SP_EXECUTESQL or not positional:
            return error(2812, "only sp_executesql is supported") + done(0xFE, 0x0002, 0)
        return execute(positional[0], named, 0xFF) + b"\x79" + struct.pack("<i", 0) + done(0xFE, 0, 0)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    for schema in sys.argv[1:]:
        with open(schema, encoding="utf-8") as source:
            DB.executescript(source.read())
    Server(("127.0.0.1", 1433), Handler).serve_forever()
