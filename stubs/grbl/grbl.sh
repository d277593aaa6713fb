#!/bin/sh
# Stand-in for a GRBL board (a device): a pty linked at /dev/ttyACM0 that greets like GRBL once the port
# is opened, answers ok to each line and logs each line it got to the file given (default /tmp/grbl.log).
if [ "$1" = serve ]; then
	printf "\r\nGrbl 1.1h ['\$' for help]\r\n"
	while read -r line; do
		echo "$line" >> "$2"
		printf 'ok\r\n'
	done
	exit
fi
exec socat PTY,link=/dev/ttyACM0,raw,echo=0,wait-slave EXEC:"sh $0 serve ${1:-/tmp/grbl.log}"
