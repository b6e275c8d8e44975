#!/bin/sh
# 啟動範例網站: 建置 FENLANIX.Class.dll 放進網站的 bin/, 行事曆 (src/OCX) 放進網站的 OCX/, 再於背景啟動
# classic ASP 替身 (stubs/asp_session.py), fastcgi-mono-server4 與其前面的 nginx: http://127.0.0.1:PORT/
#   SITE     網站目錄 (預設本目錄)
#   PORT     nginx 的埠 (預設 8080); fastcgi-mono-server4 用 PORT+1, ASP 替身用 PORT+2
#   NOBUILD  給值時不建置 (網站的 bin/ 已有 FENLANIX.Class.dll)
# 停止: kill $(cat SITE/.run/pids)
set -e
here=$(cd "$(dirname "$0")" && pwd)
SITE=$(cd "${SITE:-$here}" && pwd)
PORT=${PORT:-8080}
run=$SITE/.run
[ -n "$NOBUILD" ] || dotnet build "$here/../src/FENLANIX.Class/FENLANIX.Class/FENLANIX.Class.csproj" -c Release -o "$SITE/bin" -nologo -v q
mkdir -p "$SITE/OCX" "$run"
cp "$here"/../src/OCX/* "$SITE/OCX/"
cat > "$run/nginx.conf" <<EOF
daemon off;
pid $run/nginx.pid;
events {}
http {
	include /etc/nginx/mime.types;
	access_log off;
	server {
		listen 127.0.0.1:$PORT;
		root $SITE;
		index Default.aspx;
		location /bin/ { deny all; }
		location ~ \.(aspx|ashx|asmx|axd)$ {
			fastcgi_pass 127.0.0.1:$((PORT + 1));
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param HTTP_HOST \$http_host;
		}
		location ~ \.asp$ {
			proxy_pass http://127.0.0.1:$((PORT + 2));
		}
	}
}
EOF
python3 "$here/../stubs/asp_session.py" $((PORT + 2)) > "$run/asp.log" 2>&1 &
echo $! > "$run/pids"
fastcgi-mono-server4 /applications=/:"$SITE"/ /socket=tcp:127.0.0.1:$((PORT + 1)) > "$run/fastcgi.log" 2>&1 &
echo $! >> "$run/pids"
nginx -p "$run" -c "$run/nginx.conf" -e "$run/nginx.log" >> "$run/nginx.log" 2>&1 &
echo $! >> "$run/pids"
echo "http://127.0.0.1:$PORT/ (停止: kill \$(cat $run/pids))"
