#!/usr/bin/env bash
# Starts TMKGenerator as if the terminal were plugged in by USB: the terminal stand-in on a free
# loopback port, a socat pseudo-terminal at a free /dev/ttyUSB<n> joined to it, the registry
# entry the program looks for (VID 1234, PID 0101), and mono with the modem-line library.
# Usage: start-tmkgenerator.sh [replies file]. DEVICE_LOG names a file for the stand-in's output.
set -e
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/../.." && pwd)
replies=${1:-$root/stubs/device/replies.txt}
work=$(mktemp -d)
log=${DEVICE_LOG:-$work/device.log}
pids=()
link=
stop() {
    kill "${pids[@]}" 2>/dev/null || true
    [ -n "$link" ] && rm -f "$link"
    rm -rf "$work"
}
trap stop EXIT

gcc -shared -fPIC -o "$work/modemlines.so" "$here/modemlines.c" -ldl

: > "$log"
mono "$root/stubs/device/bin/Debug/net48/device.exe" 0 "$replies" > >(tee -a "$log") &
pids+=($!)
for i in $(seq 100); do
    port=$(sed -n 's/^listening on //p' "$log")
    [ -n "$port" ] && break
    sleep 0.1
done

n=0
while [ -e "/dev/ttyUSB$n" ]; do n=$((n + 1)); done
link=/dev/ttyUSB$n
socat "PTY,link=$link,raw,echo=0" "TCP:127.0.0.1:$port" &
pids+=($!)
for i in $(seq 100); do [ -e "$link" ] && break; sleep 0.1; done

export MONO_REGISTRY_PATH=$work/registry
key="$MONO_REGISTRY_PATH/LocalMachine/system/currentcontrolset/enum/usb/vid_1234&pid_0101/0001/device parameters"
mkdir -p "$key"
printf '<values>\n<value name="PortName"\ntype="string">%s</value>\n</values>\n' "$link" > "$key/values.xml"

LD_PRELOAD=$work/modemlines.so mono "$root/TMKGenerator/bin/Debug/net48/TMKGenerator.exe"
