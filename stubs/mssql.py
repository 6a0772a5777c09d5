# Stand-in for Microsoft SQL Server: speaks just enough of its TDS protocol for a client to log in, and nothing more.
# Usage: python3 stubs/mssql.py PORT USER PASSWORD DATABASE; it listens on 127.0.0.1:PORT.
import socket, struct, sys, threading

port, user, password, database = sys.argv[1:]


def read(conn):
    data = b''
    while True:
        head = conn.recv(8, socket.MSG_WAITALL)
        if len(head) < 8:
            return None, None
        data += conn.recv(struct.unpack('>H', head[2:4])[0] - 8, socket.MSG_WAITALL)
        if head[1] & 1:
            return head[0], data


def token(kind, body):
    return struct.pack('<BH', kind, len(body)) + body


def error(number, message):
    return token(0xAA, struct.pack('<IBBH', number, 1, 14, len(message)) + message.encode('utf-16le') + bytes(6))


def field(data, at, password=False):
    offset, length = struct.unpack_from('<HH', data, at)
    raw = data[offset:offset + 2 * length]
    if password:
        raw = bytes((b ^ 0xA5) >> 4 | ((b ^ 0xA5) & 15) << 4 for b in raw)
    return raw.decode('utf-16le')


def serve(conn):
    with conn:
        while True:
            kind, data = read(conn)
            if kind is None:
                return
            if kind == 0x12:
                reply = b'\0\0\x0b\0\x06\1\0\x11\0\1\xff' + bytes(6) + b'\2'
            else:
                name, db = field(data, 40), field(data, 68)
                if name != user or field(data, 44, True) != password:
                    reply = error(18456, f"Login failed for user '{name}'.")
                elif db not in ('', database):
                    reply = error(4060, f'Cannot open database "{db}" requested by the login. The login failed.')
                else:
                    reply = token(0xAD, b'\1\x74\0\0\4\4' + 'stub'.encode('utf-16le') + bytes(4))
                reply += b'\xfd' + bytes(12)
            conn.sendall(struct.pack('>BBHHBB', 4, 1, len(reply) + 8, 0, 1, 0) + reply)


server = socket.create_server(('127.0.0.1', int(port)))
while True:
    threading.Thread(target=serve, args=(server.accept()[0],), daemon=True).start()
