#!/usr/bin/env bash
# Makes (once) the self-signed certificate for localhost / 127.0.0.1 that the Site (Kestrel) and the SMTP stand-in
# use, and adds it to the system's trusted certificates so .NET's TLS checks (EmailService's SmtpClient) pass.
# Writes under .run/cert/ (git-ignored):
#   localhost.crt, localhost.key  PEM certificate and key
#   localhost.pfx                 PKCS#12, password isqm-local (the SMTP stand-in's default)
#   localhost.pfx.b64             PKCS#12 without a password, base64 on one line (the value for Application:SSL:Cert)
set -e
cd "$(dirname "$0")/.."
SUDO=$([ "$(id -u)" = 0 ] || echo sudo)
DIR=.run/cert

if ! command -v openssl >/dev/null || ! command -v update-ca-certificates >/dev/null; then
  $SUDO apt-get update -qq && $SUDO apt-get install -y -qq openssl ca-certificates >/dev/null
fi

mkdir -p "$DIR"
if [ ! -s "$DIR/localhost.crt" ] || [ ! -s "$DIR/localhost.key" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -addext "extendedKeyUsage=serverAuth" \
    -keyout "$DIR/localhost.key" -out "$DIR/localhost.crt" 2>/dev/null
  rm -f "$DIR/localhost.pfx" "$DIR/localhost.pfx.b64"
fi
[ -s "$DIR/localhost.pfx" ] || openssl pkcs12 -export -in "$DIR/localhost.crt" -inkey "$DIR/localhost.key" \
  -passout pass:isqm-local -out "$DIR/localhost.pfx"
[ -s "$DIR/localhost.pfx.b64" ] || openssl pkcs12 -export -in "$DIR/localhost.crt" -inkey "$DIR/localhost.key" \
  -passout pass: | base64 -w0 > "$DIR/localhost.pfx.b64"

TRUSTED=/usr/local/share/ca-certificates/isqm-localhost.crt
if ! cmp -s "$DIR/localhost.crt" "$TRUSTED"; then
  $SUDO cp "$DIR/localhost.crt" "$TRUSTED"
  $SUDO update-ca-certificates >/dev/null
fi
echo "certificate: $PWD/$DIR (trusted as $TRUSTED)"
