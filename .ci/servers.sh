#!/usr/bin/env bash
# Starts on 127.0.0.1 the servers that the tests and runs use:
#  - WebDAV (rclone) on :8081 over /tmp/ci-srv/dav, user gardelin / gardelin (GardeLin's folders);
#  - HTTP on :80 over /tmp/ci-srv/ftp/files (MiteVex's wbase, GardeLin's dorsato.txt);
#  - FTP (vsftpd) on :21, user mitevex / mitevex, home /tmp/ci-srv/ftphome (MiteVex's fbase is files/):
#    a folder of its own, so that a test can hold a file on one server and not on the other.
# Names such as updates.example are pointed at 127.0.0.1 by tests/run.sh, not here.
set -eu
SRV=/tmp/ci-srv
mkdir -p "$SRV/dav" "$SRV/ftp/files" "$SRV/ftphome/files"
for f in "$SRV"/*.pid; do [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null || true; rm -f "$f"; done
pkill -x vsftpd 2>/dev/null || true

nohup rclone serve webdav "$SRV/dav" --addr 127.0.0.1:8081 --user gardelin --pass gardelin --dir-cache-time 1s \
  > "$SRV/dav.log" 2>&1 & echo $! > "$SRV/dav.pid"
nohup python3 -m http.server 80 --bind 127.0.0.1 --directory "$SRV/ftp/files" \
  > "$SRV/http.log" 2>&1 & echo $! > "$SRV/http.pid"

id mitevex >/dev/null 2>&1 || useradd -M -d "$SRV/ftphome" -s /bin/bash mitevex
echo 'mitevex:mitevex' | chpasswd
usermod -d "$SRV/ftphome" mitevex >/dev/null 2>&1 || true
chmod -R a+rwX "$SRV"
mkdir -p /var/run/vsftpd/empty
cat > "$SRV/vsftpd.conf" <<CONF
listen=YES
listen_address=127.0.0.1
listen_port=21
anonymous_enable=NO
local_enable=YES
write_enable=NO
pasv_enable=YES
pasv_address=127.0.0.1
pasv_min_port=40000
pasv_max_port=40100
secure_chroot_dir=/var/run/vsftpd/empty
pam_service_name=vsftpd
seccomp_sandbox=NO
background=NO
CONF
nohup vsftpd "$SRV/vsftpd.conf" > "$SRV/ftp.log" 2>&1 & echo $! > "$SRV/ftp.pid"

for port in 8081 80 21; do
  for i in $(seq 1 50); do
    (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
    sleep 0.2
  done
done
echo "servers: WebDAV :8081, HTTP :80, FTP :21 on 127.0.0.1"
