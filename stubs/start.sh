#!/usr/bin/env bash
# Installs what SqlA needs here (Mono, Debian's Python modules, PostgreSQL) and starts the stand-ins:
# the MongoDB server on localhost:27017, the SMTP server on localhost:587 (mail in /tmp/sqla-mail),
# PostgreSQL with role and database "sqla" (password "sqla"). Running it twice does no harm.
set -e
here=$(cd "$(dirname "$0")" && pwd)
pkgs="mono-devel ca-certificates-mono python3-mockupdb python3-mongomock python3-aiosmtpd postgresql openssl"
dpkg -s $pkgs >/dev/null 2>&1 || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $pkgs >/dev/null; }

# a certificate for localhost, trusted by Mono, for the SMTP stand-in's STARTTLS
if [ ! -f /etc/sqla-smtp/cert.pem ]; then
  mkdir -p /etc/sqla-smtp
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
    -keyout /etc/sqla-smtp/key.pem -out /etc/sqla-smtp/cert.pem 2>/dev/null
  cp /etc/sqla-smtp/cert.pem /usr/local/share/ca-certificates/sqla-smtp.crt
  update-ca-certificates >/dev/null 2>&1
fi

up() { (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null; }
up 27017 || exec setsid /usr/bin/python3 "$here/mongod.py" >/tmp/sqla-mongod.log 2>&1 < /dev/null &
up 587 || exec setsid /usr/bin/python3 "$here/smtpd.py" >/tmp/sqla-smtpd.log 2>&1 < /dev/null &
pg_ctlcluster "$(ls /etc/postgresql | head -1)" main start >/dev/null 2>&1 || true
for port in 27017 587 5432; do
  for i in $(seq 60); do up $port && break; sleep 0.5; done
  up $port || { echo "nothing listens on port $port"; exit 1; }
done
su postgres -c "psql -tAc \"select 1 from pg_roles where rolname='sqla'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"create role sqla login password 'sqla'\" && createdb -O sqla sqla"
