#!/bin/sh
# Makes the Squid for Windows folder DIR/squid that the parts expect (what the Squid download
# holds): etc\mime.conf.default, an empty etc\htpasswd (Mono's File.Exists is true for the
# dangling link to it), var\logs, var\cache, libexec and the sbin\ folder that is the
# working directory of every squid.exe run (Mono keeps the trailing backslash of "c:\squid\sbin\").
# The programs themselves are Debian's squid behind stubs/host/squid.exe.
set -e
mkdir -p "$1/squid/etc" "$1/squid/var/logs" "$1/squid/var/cache" "$1/squid/libexec" "$1/squid/sbin\\"
cp /usr/share/squid/mime.conf "$1/squid/etc/mime.conf.default"
: > "$1/squid/etc/htpasswd"
