#!/bin/bash
# Starts Mibeno under Mono with its stand-ins: ./run.sh /install | /c | /s | /debug
# The webmailer stand-in (stubs/webmailer) runs while the program runs. The local store, the
# stand-in's outbox and uploads live in $MIBENO_DATA (default ~/.mibeno).
cd "$(dirname "$0")"
data=${MIBENO_DATA:-$HOME/.mibeno}
mkdir -p "$data/windows"
/usr/bin/python3 stubs/webmailer/webmailer.py --data "$data/webmailer" &
service=$!
trap 'kill $service' EXIT
sleep 1
cd src/mibeno/bin/Debug/net48
MONO_IOMAP=all LANG=en_US.UTF-8 MONO_BROWSER_ENGINE=webkit windir="$data/windows" SystemRoot="$data/windows" \
    mono mibeno.exe "$@"
