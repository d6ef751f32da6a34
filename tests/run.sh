#!/bin/bash
# テストの実行：ビルドし、テスト用の Dovecot を 127.0.0.1 で起動して、xunit.console を Xvfb の下で動かす（日本語の環境で）
set -e
cd "$(dirname "$0")"
export LANG=ja_JP.UTF-8 HOME=${HOME:-/root}
dotnet build -c Release -v q Vectorダウンロード数グラフ化アプリ.Tests.csproj

export MAIL_DIR=$(mktemp -d)
ports=($(python3 -c 'import socket
for _ in range(2):
    s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1]); s.close()'))
export POP3_PORT=${ports[0]} IMAP_PORT=${ports[1]}
chmod 755 "$MAIL_DIR"
for user in pop imap acct; do
  echo "$user:{PLAIN}pass" >> "$MAIL_DIR/passwd"
  mkdir -p "$MAIL_DIR/mail/$user/"{cur,new,tmp}
done
# acct は INBOX のほかに2つのフォルダを持つ（"&ZeVnLIqe-" は「日本語」）
mkdir -p "$MAIL_DIR/mail/acct/.Archive/"{cur,new,tmp} "$MAIL_DIR/mail/acct/.&ZeVnLIqe-/"{cur,new,tmp}
chown -R dovecot:dovecot "$MAIL_DIR/mail"
sed -e "s|@DIR@|$MAIL_DIR|g" -e "s|@POP3@|$POP3_PORT|" -e "s|@IMAP@|$IMAP_PORT|" dovecot.conf > "$MAIL_DIR/dovecot.conf"
dovecot -c "$MAIL_DIR/dovecot.conf"
trap 'doveadm -c "$MAIL_DIR/dovecot.conf" stop 2>/dev/null; rm -rf "$MAIL_DIR"' EXIT

cd bin/Release/net48
xvfb-run -a mono xunit.console.exe Vectorダウンロード数グラフ化アプリ.Tests.dll -noappdomain -parallel none -xml results.xml
python3 -c 'import sys, xml.etree.ElementTree as ET
a = ET.parse("results.xml").getroot().find("assembly")
print("%s passed, %s failed" % (a.get("passed"), a.get("failed")))'
