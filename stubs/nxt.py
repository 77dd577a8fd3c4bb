#!/usr/bin/env python3
# Stand-in for the LEGO NXT brick behind a Bluetooth serial port; not a rebuild of the brick.
# `python3 stubs/nxt.py 14` opens a pseudo-terminal, links it as COM14 in the current folder
# (Mono opens the port name COM14 as that path), and prints one line per NXT direct command
# MessageWrite that the program writes to it, as `mailbox 1: 8` (mailbox numbered from 1,
# message as a 32-bit little-endian number). Bytes it can't decode are printed as bytes.
import os
import select
import signal
import sys
import tty

MESSAGE_WRITE = bytes([0x80, 0x09])  # direct command with no reply, MessageWrite


def decode(packet):
	if packet[:2] == MESSAGE_WRITE and len(packet) == 9 and packet[3] == 5 and packet[8] == 0:
		return "mailbox %d: %d" % (packet[2] + 1, int.from_bytes(packet[4:8], "little", signed=True))
	return "bytes: " + " ".join(str(b) for b in packet)


def main():
	link = "COM" + sys.argv[1]
	master, slave = os.openpty()
	tty.setraw(slave)
	os.symlink(os.ttyname(slave), link)
	signal.signal(signal.SIGTERM, lambda signum, frame: sys.exit(0))
	received = b""
	try:
		while True:
			select.select([master], [], [])
			received += os.read(master, 1024)
			while len(received) >= 2:
				length = 2 + received[0] + 256 * received[1]
				if len(received) < length:
					break
				print(decode(received[2:length]), flush=True)
				received = received[length:]
	except KeyboardInterrupt:
		pass
	finally:
		os.remove(link)


main()
