#!/usr/bin/env bash
# Stand-in for the serial line and the device: socat joins two pseudo-terminals, the device
# stand-in (DeviceStandIn.cs, under Mono) answers at addresses 1 and 300 on one end, and the given
# command runs with the other end's path in OWEN_PORT and ptyshim.c preloaded. What it started is stopped by PID.
# Usage: stubs/serial-line.sh COMMAND [ARGS...]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
work=$(mktemp -d)
pids=()
cleanup() { kill "${pids[@]}" 2>/dev/null || true; rm -rf "$work"; }
trap cleanup EXIT

gcc -shared -fPIC -o "$work/ptyshim.so" "$here/ptyshim.c" -ldl
mcs -nologo -out:"$work/DeviceStandIn.exe" "$here/DeviceStandIn.cs"

socat pty,raw,echo=0,link="$work/device" pty,raw,echo=0,link="$work/pc" &
pids+=($!)
for _ in $(seq 50); do
    [ -e "$work/device" ] && [ -e "$work/pc" ] && break
    sleep 0.1
done
LD_PRELOAD="$work/ptyshim.so" mono "$work/DeviceStandIn.exe" "$work/device" 1 300 &
pids+=($!)
sleep 1

OWEN_PORT="$work/pc" LD_PRELOAD="$work/ptyshim.so" "$@"
