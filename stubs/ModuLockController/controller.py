#!/usr/bin/env python3
"""Stand-in for a ModuLock controller (a device): a pseudo-terminal linked at LINK that reads the
plug-in's 10-byte frames, prints each one decoded and answers ACK when the frame is well formed
(start 0x02, end 0x03, both checksum bytes right) and NAK otherwise; --silent answers nothing,
--nak answers NAK to every frame, --late answers each frame 0.3 s after it came.

usage: controller.py LINK [--silent | --nak] [--late]
"""
import os
import pty
import sys
import time
import tty

ACK, NAK = b"\x06", b"\x15"


def decode(frame):
    """The frame read as the controller reads it, and whether it is well formed."""
    total = sum(frame[1:7])
    good = (frame[0] == 0x02 and frame[9] == 0x03
            and frame[7] == (total | 0xF0) & 0xFF and frame[8] == (total | 0x0F) & 0xFF)
    command = chr(frame[4])
    if command == "R":
        target = "reset"
    else:
        address = frame[5] - 0x80
        target = "row %d col %d" % (address // 16, address % 16)
    return "station 0x%02X %s %s %s" % (frame[3], command, target, "ok" if good else "bad"), good


def main():
    link = sys.argv[1]
    silent = "--silent" in sys.argv[2:]
    nak = "--nak" in sys.argv[2:]
    late = "--late" in sys.argv[2:]
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print("ready", flush=True)
    pending = b""
    try:
        while True:
            data = os.read(master, 64)
            if not data:
                break
            pending += data
            while len(pending) >= 10:
                frame, pending = pending[:10], pending[10:]
                text, good = decode(frame)
                print(text, flush=True)
                if late:
                    time.sleep(0.3)
                if not silent:
                    os.write(master, ACK if good and not nak else NAK)
    finally:
        os.remove(link)


if __name__ == "__main__":
    main()
