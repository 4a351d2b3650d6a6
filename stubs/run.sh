#!/bin/sh
# Starts one part, PART = krakenConfig, clearSettings, SquidConfigLoader or redir, as it runs on
# Windows: in the stand-in C: drive ($MACHINE_ROOT, else machine/ in this checkout; see machine.sh),
# with the stand-ins for squid.exe, installutil.exe and ipconfig on PATH, the update server as the
# HTTP proxy and the SMTP stand-in (mail kept in $MACHINE_ROOT/mail).
# The web service is not started here: config installs it and the service manager runs it.
here=$(cd "$(dirname "$0")/.." && pwd)
part=$1
shift
export MACHINE_ROOT="${MACHINE_ROOT:-$here/machine}"
"$here/stubs/machine.sh" "$MACHINE_ROOT" || exit 1
# The parts write "<folder>\krakenConfig.xml" (one file name beside bin/) but DataSet.ReadXml reads
# that path as a URI, bin/krakenConfig.xml: links in bin/ make the two one file (likewise log.xml).
[ -L "$here/bin/krakenConfig.xml" ] || ln -s '../bin\krakenConfig.xml' "$here/bin/krakenConfig.xml"
[ -L "$here/bin/log.xml" ] || ln -s '../bin\log.xml' "$here/bin/log.xml"
export PATH="$here/stubs/host:$PATH"
# The update server and mail stand-ins, on loopback (each ends at once when already running).
export http_proxy="${http_proxy:-http://127.0.0.1:8089/}"
python3 "$here/stubs/update-server.py" >/dev/null 2>&1 &
python3 "$here/stubs/smtp-server.py" "$MACHINE_ROOT/mail" >/dev/null 2>&1 &
sleep 1
cd "$MACHINE_ROOT" && exec mono "$here/bin/$part.exe" "$@"
