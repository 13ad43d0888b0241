#!/usr/bin/env python3
"""Stand-in for a MIFARE Classic 1K card lying on a contactless PC/SC reader.

Connects to the virtual reader of pcscd's vpcd driver (vsmartcard-vpcd, 127.0.0.1:35963) and
answers the reader pseudo-APDUs that the card reader provider sends: FF CA (card id), FF 82 (load
key), FF 86 (authenticate a block with key A or B) and FF B0 (read a block). The card lies on the
reader while this script runs; ending the script takes it away.

Usage: vcard.py CARDID [--key-a HEX] [--key-b HEX]
The memory byte at address a holds a % 256.
"""
import argparse
import socket
import struct
import sys
import time

ATR = bytes.fromhex("3B8F8001804F0CA000000306030001000000006A")
OK = b"\x90\x00"
PORT = 35963


class Card:
    def __init__(self, uid, memory, key_a, key_b):
        self.uid, self.memory, self.keys = uid, memory, {0x60: key_a, 0x61: key_b}
        self.reset()

    def reset(self):
        self.loaded, self.sector = {}, None

    def answer(self, apdu):
        if len(apdu) < 4 or apdu[0] != 0xFF:
            return b"\x6E\x00"
        ins, p1, p2, data = apdu[1], apdu[2], apdu[3], apdu[5:]
        if ins == 0xCA and p1 == 0:
            return self.uid + OK
        if ins == 0x82 and len(data) == 6:
            self.loaded[p2] = bytes(data)
            return OK
        if ins == 0x86 and len(data) == 5:
            block, key_type, slot = data[1] << 8 | data[2], data[3], data[4]
            if block < 64 and key_type in self.keys and self.loaded.get(slot) == self.keys[key_type]:
                self.sector = block // 4
                return OK
            self.sector = None
            return b"\x63\x00"
        if ins == 0xB0 and len(apdu) == 5:
            block = p1 << 8 | p2
            if block >= 64 or self.sector != block // 4:
                return b"\x69\x82"
            return self.memory[block * 16:block * 16 + (apdu[4] or 16)] + OK
        return b"\x6A\x81"


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("cardid")
    parser.add_argument("--key-a", default="FFFFFFFFFFFF")
    parser.add_argument("--key-b", default="FFFFFFFFFFFF")
    args = parser.parse_args()
    memory = bytes(a % 256 for a in range(1024))
    card = Card(bytes.fromhex(args.cardid), memory, bytes.fromhex(args.key_a), bytes.fromhex(args.key_b))
    for _ in range(100):
        try:
            connection = socket.create_connection(("127.0.0.1", PORT))
            break
        except OSError:
            time.sleep(0.1)
    else:
        sys.exit("vpcd does not listen on port %d" % PORT)
    with connection:
        while True:
            head = connection.recv(2, socket.MSG_WAITALL)
            if len(head) < 2:
                return
            size, = struct.unpack(">H", head)
            message = connection.recv(size, socket.MSG_WAITALL)
            if size == 1:
                if message[0] in (0, 1, 2):
                    card.reset()
                if message[0] != 4:
                    continue
                reply = ATR
            else:
                reply = card.answer(message)
            connection.sendall(struct.pack(">H", len(reply)) + reply)


if __name__ == "__main__":
    main()
