#!/bin/bash
# Setup, once a machine: Debian's packages, then PostgreSQL's role for the site.
set -e
apt-get update
apt-get install -y mono-complete mono-fastcgi-server4 nginx-light postgresql
pg_ctlcluster 15 main start || true
su postgres -c "psql -c \"create role documentos login createdb password 'documentos'\"" || true
