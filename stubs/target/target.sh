#!/usr/bin/env bash
# Stand-in for the target board on a serial port. It makes a pseudo-terminal pair with socat, links
# one end where Mono's SerialPort.GetPortNames finds it, and writes to the other end a
# LANNETOR_SWFG line with VOL= and SOC= (tenths of a percent) every second, as the board does.
# Like a UART, it loses the lines of the seconds in which no program other than socat has the port open.
#
#   target.sh [--port /dev/ttyUSB0] [--soc 80] [--rate 1] [--charge] [--invalid-after N]
#   --port           where the board's end is linked (default /dev/ttyUSB0)
#   --soc            start SOC in percent (default 80)
#   --rate           SOC change in percent a minute (default 1); it falls, or rises with --charge
#   --invalid-after  after N lines sent, send lines that carry no valid SOC
set -u
port=/dev/ttyUSB0 soc=80 rate=1 sign=-1 invalid_after=-1
while [ $# -gt 0 ]; do
    case "$1" in
        --port) port=$2; shift ;;
        --soc) soc=$2; shift ;;
        --rate) rate=$2; shift ;;
        --charge) sign=1 ;;
        --invalid-after) invalid_after=$2; shift ;;
        *) echo "unknown option $1" >&2; exit 2 ;;
    esac
    shift
done
board=$(mktemp -u /tmp/target-board.XXXXXX)
socat "PTY,link=$port,raw,echo=0" "PTY,link=$board,raw,echo=0" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null; rm -f "$board"' EXIT INT TERM
for _ in $(seq 50); do [ -e "$board" ] && [ -e "$port" ] && break; sleep 0.1; done
echo "target board on $port"
pts=$(readlink -f "$port")
exec 3>"$board"
start=$(date +%s) n=0
while kill -0 $socat_pid 2>/dev/null; do
    elapsed=$(( $(date +%s) - start ))
    # tenths of a percent, kept within 0..1000
    tenths=$(awk -v s="$soc" -v r="$rate" -v g="$sign" -v t="$elapsed" 'BEGIN { v = int((s + g * r * t / 60) * 10); print (v < 0 ? 0 : (v > 1000 ? 1000 : v)) }')
    vol=$(( 3000 + tenths * 12 / 10 ))
    find /proc/[0-9]*/fd -lname "$pts" 2>/dev/null | grep -qv "^/proc/$socat_pid/" || { sleep 1; continue; }
    if [ "$invalid_after" -ge 0 ] && [ "$n" -ge "$invalid_after" ]; then
        printf 'LANNETOR_SWFG VOL=%d CAP=0\r\n' "$vol" >&3
    else
        printf 'LANNETOR_SWFG VOL=%d SOC=%d CAP=28466 AVGCUR=30 TEMP=213 T=%d\r\n' "$vol" "$tenths" "$elapsed" >&3
    fi
    n=$((n + 1))
    sleep 1
done
