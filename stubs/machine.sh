#!/bin/sh
# Stand-in for the C: drive: lays out folder ROOT (made if missing) as the current directory of
# every part and service. It holds a real folder c: and literal-named links for the Windows paths
# that the code opens, watches or extracts into (Mono takes "c:\squid\etc\squid.conf" as one file
# name), and services/, the service-manager stand-in's registry.
# With --squid it also puts the Squid for Windows folder into c:\squid, as a download would.
set -e
here=$(cd "$(dirname "$0")" && pwd)
root=$1
mkdir -p "$root/c:" "$root/services"
cd "$root"
link() { [ -L "$1" ] || ln -s "$2" "$1"; }
link 'c:\' 'c:'
link 'c:\squid' 'c:/squid'
link 'c:\squid\' 'c:/squid'
link 'c:\squid\etc\squid.conf' 'c:/squid/etc/squid.conf'
link 'c:\squid\etc\mime.conf.default' 'c:/squid/etc/mime.conf.default'
link 'c:\squid\etc\htpasswd' 'c:/squid/etc/htpasswd'
link 'c:\squid\var\logs\' 'c:/squid/var/logs'
link 'c:\squid\var\logs\access.log' 'c:/squid/var/logs/access.log'
if [ "$2" = --squid ]; then
	"$here/squid-files.sh" c:
fi
