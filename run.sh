#!/bin/bash
# ./run.sh test: installs what the machine lacks, builds and runs the tests.
# ./run.sh start: the same build, then the GRBL stand-in and the program, which reads commands.
set -e
cd "$(dirname "$0")"
dpkg -s mono-complete socat potrace libgdiplus >/dev/null 2>&1 || {
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete socat potrace libgdiplus
}
dotnet build tests -v q -nologo
gcc -shared -fPIC -o bin/libptymodem.so stubs/grbl/ptymodem.c -ldl
export MONO_IOMAP=all LD_PRELOAD=$PWD/bin/libptymodem.so
if [ "$1" = start ]; then
	stubs/grbl/grbl.sh &
	sleep 1
	mono bin/Player.exe
	kill $! 2>/dev/null || true
else
	dotnet test tests --no-build -e HOME="$(mktemp -d)"
fi
