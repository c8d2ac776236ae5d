#!/bin/sh
# snmpd pass script for SnmpTests (net-snmp pass protocol): the Cisco and Cisco WLC objects the agent
# reads, and hrProcessorLoad with fixed loads (snmpd's own appears only a minute after it starts).
# Called as: cisco-pass.sh ROOT SETSFILE -g OID | -n OID | -s OID TYPE VALUE. Only rows under ROOT are
# served; sets are accepted and appended to SETSFILE as "OID TYPE VALUE" lines.
if [ "$3" = "-s" ]; then
  echo "$4 $5 $6" >> "$2"
  exit 0
fi
awk -v root="$1" -v mode="$3" -v req="$4" '
function cmp(a, b,   x, y, n, m, i) {
  n = split(a, x, "."); m = split(b, y, ".")
  for (i = 2; i <= n && i <= m; i++) if (x[i] + 0 != y[i] + 0) return x[i] + 0 < y[i] + 0 ? -1 : 1
  return n - m
}
index($1, root ".") == 1 && ((mode == "-g" && $1 == req) || (mode == "-n" && cmp($1, req) > 0)) {
  print $1; print $2; sub(/^[^ ]+ [^ ]+ /, ""); print; exit
}' <<'TABLE'
.1.3.6.1.2.1.25.3.3.1.2.196608 integer 25
.1.3.6.1.2.1.25.3.3.1.2.196609 integer 26
.1.3.6.1.2.1.25.3.3.1.2.196610 integer 27
.1.3.6.1.4.1.9.2.1.8.0 integer 3000000
.1.3.6.1.4.1.9.2.1.58.0 integer 23
.1.3.6.1.4.1.9.3.6.6.0 integer 8000000
.1.3.6.1.4.1.9.9.23.1.2.1.1.3.1.1 integer 1
.1.3.6.1.4.1.9.9.23.1.2.1.1.3.2.1 integer 1
.1.3.6.1.4.1.9.9.23.1.2.1.1.4.1.1 octet 0a 00 00 01
.1.3.6.1.4.1.9.9.23.1.2.1.1.4.2.1 octet 0a 00 00 02
.1.3.6.1.4.1.9.9.42.1.2.1.1.2.1 string gartador
.1.3.6.1.4.1.9.9.42.1.2.1.1.2.2 string gartador
.1.3.6.1.4.1.9.9.42.1.2.1.1.2.4 string gartador
.1.3.6.1.4.1.9.9.48.1.1.1.5.1 gauge 1000000
.1.3.6.1.4.1.9.9.48.1.1.1.6.1 gauge 3000000
.1.3.6.1.4.1.9.9.109.1.1.1.1.5.1 gauge 17
.1.3.6.1.4.1.14179.1.1.5.1 integer 12
.1.3.6.1.4.1.14179.1.1.5.2 integer 500000
.1.3.6.1.4.1.14179.1.1.5.3 integer 200000
TABLE
