#!/bin/bash
# Start: builds the site, loads db/esquema.sql into a new database and serves web/ on http://127.0.0.1:8080/.
set -e
cd "$(dirname "$0")"
raiz=$PWD/web
pkill -f fastcgi-mono-server4 || true
pkill nginx || true
pg_ctlcluster 15 main start || true
dotnet build sitio.csproj
su postgres -c "dropdb --if-exists documentos && createdb -O documentos documentos"
PGPASSWORD=documentos psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U documentos -d documentos -f db/esquema.sql
cat > /tmp/documentos-nginx.conf <<EOT
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:8080;
    location / {
      root $raiz;
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
EOT
nginx -c /tmp/documentos-nginx.conf
nohup fastcgi-mono-server4 --applications=/:$raiz --socket=tcp:127.0.0.1:9000 > /tmp/documentos-fastcgi.log 2>&1 &
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8080/formularios/doc/doc_requisicion.aspx && exit 0; sleep 2; done
echo "the site did not answer" >&2; exit 1
