#!/usr/bin/env bash
# Stand-in for the board on a serial port. It builds the library that lets Mono's SerialPort set
# modem lines on a pseudo-terminal, starts a pseudo-terminal pair (socat) and the board stand-in
# (Board/) on one end, and runs the command that it is given in a private mount namespace whose
# /dev lists the other end alone, as /dev/ttyUSB0, so that no real port of the machine is opened.
# BOARD_IMAGE names the file where the board writes the pages that it receives, and BOARD_PORT the
# board's port, which /dev/ttyUSB0 links to.
# Usage: bash stubs/with-board.sh COMMAND [ARGUMENT...]
set -eu
stubs=$(cd "$(dirname "$0")" && pwd)
work=$(mktemp -d)
pids=
trap 'kill $pids 2>/dev/null; rm -rf "$work"' EXIT
gcc -shared -fPIC -o "$work/pty-modem-lines.so" "$stubs/pty-modem-lines.c" -ldl
dotnet build "$stubs/Board/Board.csproj" -nologo -v q -o "$work/board-bin" >/dev/null
socat pty,raw,echo=0,link="$work/host" pty,raw,echo=0,link="$work/board" &
pids=$!
while [ ! -e "$work/host" ] || [ ! -e "$work/board" ]; do sleep 0.1; done
export LD_PRELOAD="$work/pty-modem-lines.so" MONO_IOMAP=all BOARD_IMAGE="$work/board.img" BOARD_PORT="$work/host"
mono "$work/board-bin/Board.exe" "$work/board" "$BOARD_IMAGE" &
pids="$pids $!"
mkdir "$work/dev"
unshare --mount --propagation private bash -c '
    set -e
    work=$1; shift
    mount --rbind /dev "$work/dev"
    mount -t tmpfs tmpfs /dev
    for name in null zero random urandom tty ptmx pts shm fd; do ln -s "$work/dev/$name" /dev/$name; done
    ln -s "$BOARD_PORT" /dev/ttyUSB0
    "$@"' bash "$work" "$@"
