# Sets up the stand-in for the Windows host; source it (". stubs/host.sh"). It puts the stand-in's
# native libraries (stubs/bin, made by build.sh) on LD_LIBRARY_PATH, starts the SMB server of
# stubs/smb.conf on loopback (state in a temporary folder) unless one already lists a print
# queue there, and starts Xvfb when there is no DISPLAY (its process id in XVFB_PID).
stubs=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export LD_LIBRARY_PATH="$stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"

if ! smbclient -L //localhost -N -g 2>/dev/null | grep -q '^Printer|'; then
	state=$(mktemp -d)
	mkdir -p "$state"/{run,lock,state,cache,private,ncalrpc,spool,public}
	chmod 1777 "$state/spool"
	sed "s|@STATE@|$state|g" "$stubs/smb.conf" > "$state/smb.conf"
	smbd --daemon --no-process-group --configfile="$state/smb.conf" || return 1
	for _ in $(seq 50); do
		smbclient -L //localhost -N -g 2>/dev/null | grep -q '^Printer|' && break
		sleep 0.2
	done
	smbclient -L //localhost -N -g 2>/dev/null | grep -q '^Printer|' || { echo "smbd did not start: $state/log.smbd" >&2; return 1; }
	echo "smbd started (pid file $state/run/smbd.pid)"
fi

if [ -z "${DISPLAY:-}" ]; then
	display=$(mktemp)
	Xvfb -displayfd 3 -screen 0 1280x1024x24 -nolisten tcp 3>"$display" >/dev/null 2>&1 &
	XVFB_PID=$!
	for _ in $(seq 50); do
		[ -s "$display" ] && break
		sleep 0.2
	done
	[ -s "$display" ] || { echo "Xvfb did not start" >&2; return 1; }
	export DISPLAY=":$(cat "$display")"
	echo "Xvfb started on $DISPLAY"
fi
