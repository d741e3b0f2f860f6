#!/usr/bin/env bash
# Start command: installs what is missing, starts MariaDB, loads the four databases afresh,
# starts the SQL Server stand-in (stubs/SqlServer), builds the service and serves it with
# fastcgi-mono-server4 behind nginx at http://127.0.0.1:8080/Service1.asmx
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
RUN="$ROOT/run"
mkdir -p "$RUN"

# 1. Debian packages
PAQUETES="mono-fastcgi-server4 libmono-system-web-services4.0-cil libmono-system-data4.0-cil nginx-light mariadb-server"
if ! dpkg -s $PAQUETES >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $PAQUETES
fi

# 2. earlier run of this script
for f in "$RUN"/*.pid; do
    [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null || true
    rm -f "$f"
done
sleep 1

# 3. MariaDB and the databases
mysqladmin ping >/dev/null 2>&1 || service mariadb start
mariadb -e "CREATE USER IF NOT EXISTS 'lantavo'@'%' IDENTIFIED BY 'lantavo'; CREATE USER IF NOT EXISTS 'lantavo'@'localhost' IDENTIFIED BY 'lantavo'; GRANT ALL ON *.* TO 'lantavo'@'%'; GRANT ALL ON *.* TO 'lantavo'@'localhost';"
for BD in LANTAVO_WEB SAPLIMA SAPLIMA_SELVA SAPLIMA_SGA; do
    mariadb -e "DROP DATABASE IF EXISTS $BD; CREATE DATABASE $BD CHARACTER SET utf8mb4;"
done
mariadb LANTAVO_WEB < "$ROOT/db/LANTAVO_WEB.sql"
mariadb SAPLIMA < "$ROOT/stubs/SAP_B1.sql"
mariadb SAPLIMA_SELVA < "$ROOT/stubs/SAP_B1.sql"
mariadb SAPLIMA_SGA < "$ROOT/stubs/SGA.sql"

# 4. SQL Server stand-in on 127.0.0.1:1433
dotnet build -c Release -v q "$ROOT/stubs/SqlServer/SqlServer.csproj"
nohup dotnet "$ROOT/stubs/SqlServer/bin/Release/net10.0/SqlServer.dll" > "$RUN/sqlserver.log" 2>&1 &
echo $! > "$RUN/sqlserver.pid"

# 5. the service
dotnet build -v q "$ROOT/src/WebService1.csproj"
nohup fastcgi-mono-server4 --applications=/:"$ROOT/src" --socket=tcp:127.0.0.1:9000 --printlog > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
daemon on;
events { }
http {
    access_log off;
    client_body_temp_path $RUN/body;
    fastcgi_temp_path $RUN/fastcgi_temp;
    server {
        listen 127.0.0.1:8080;
        root $ROOT/src;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -c "$RUN/nginx.conf"

# 6. wait until the service answers
for i in $(seq 1 60); do
    if curl -sf -o /dev/null "http://127.0.0.1:8080/Service1.asmx?wsdl"; then
        echo "service: http://127.0.0.1:8080/Service1.asmx"
        exit 0
    fi
    sleep 2
done
echo "the service did not answer; see $RUN/*.log" >&2
exit 1
