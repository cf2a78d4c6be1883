#!/usr/bin/env bash
# Starts the SmartMIS Web API as IIS would host it: builds it, lays out the web root (Global.asax, Web.config,
# Masters/, bin/), makes the database from src/Database/SmartMIS.sql if it doesn't exist yet, then runs the mail
# server (stubs/Mail/server.py on aiosmtpd, STARTTLS offered with a self-signed certificate), fastcgi-mono-server4 and
# nginx on the loopback.
# Ctrl-C stops what it started.
#   SITE       the web root (default ./site); App_Data/ in it holds the database SmartMIS.db and the logs
#   PORT       nginx's port (default 8080); fastcgi-mono-server4 listens on PORT+1
#   MAIL_HOST  the address the mail server listens on, port 25 (default 127.0.0.1)
#   MAIL_DIR   where each mail is kept as a file, in new/ (default SITE/App_Data/Mail)
set -euo pipefail
cd "$(dirname "$0")"
SITE=$(realpath -m "${SITE:-site}")
PORT=${PORT:-8080}
MAIL_HOST=${MAIL_HOST:-127.0.0.1}
MAIL_DIR=$(realpath -m "${MAIL_DIR:-$SITE/App_Data/Mail}")

dotnet build src/SmartMISWebApiService.csproj -nologo -v q
mkdir -p "$SITE/bin" "$SITE/App_Data" "$MAIL_DIR/new" "$MAIL_DIR/cur" "$MAIL_DIR/tmp"
cp src/bin/Debug/*.dll src/bin/Debug/*.exe "$SITE/bin/"
cp -r src/SmartMISWebApiService/Global.asax src/SmartMISWebApiService/Web.config src/SmartMISWebApiService/Masters "$SITE/"
if [ ! -f "$SITE/App_Data/SmartMIS.db" ]; then
  mono "$SITE/bin/SqlServerStandIn.exe" -C "$SITE/Web.config" -i src/Database/SmartMIS.sql > /dev/null
fi
mkdir -p "$SITE/MailReports"
if [ ! -f "$SITE/App_Data/mail-tls.key" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=$MAIL_HOST" \
    -keyout "$SITE/App_Data/mail-tls.key" -out "$SITE/App_Data/mail-tls.crt" 2> /dev/null
fi
# Mono's SMTP client (BALWeb.AutoEMail1 sends over STARTTLS) signs with SHA-1, which OpenSSL 3 refuses by default.
cat > "$SITE/App_Data/mail-openssl.cnf" <<CONF
openssl_conf = default_conf
[default_conf]
ssl_conf = ssl_sect
[ssl_sect]
system_default = system_default_sect
[system_default_sect]
CipherString = DEFAULT:@SECLEVEL=0
CONF
cat > "$SITE/App_Data/nginx.conf" <<CONF
daemon off;
pid $SITE/App_Data/nginx.pid;
error_log $SITE/App_Data/nginx-error.log;
events {}
http {
  access_log $SITE/App_Data/nginx-access.log;
  server {
    listen 127.0.0.1:$PORT;
    root $SITE;
    location / {
      fastcgi_pass 127.0.0.1:$((PORT + 1));
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF

pids=()
trap 'kill "${pids[@]}" 2> /dev/null; wait' EXIT
trap 'exit 0' INT TERM
OPENSSL_CONF="$SITE/App_Data/mail-openssl.cnf" /usr/bin/python3 stubs/Mail/server.py "$MAIL_HOST" "$SITE/App_Data/mail-tls.crt" \
  "$SITE/App_Data/mail-tls.key" "$MAIL_DIR" & pids+=($!)
fastcgi-mono-server4 --applications=/:"$SITE" --socket=tcp:127.0.0.1:$((PORT + 1)) > "$SITE/App_Data/fastcgi.log" 2>&1 & pids+=($!)
nginx -c "$SITE/App_Data/nginx.conf" & pids+=($!)
echo "SmartMIS Web API at http://127.0.0.1:$PORT/ (routes api/...); mail sent to $MAIL_HOST:25 is kept in $MAIL_DIR/new"
wait
