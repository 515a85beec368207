#!/bin/bash
# Runs the given command with what the program needs here: the stand-in gateway (bramka.py) on
# 127.0.0.1:8089 and a throwaway certificate in a private Mono store (XDG_CONFIG_HOME).
set -e
cd "$(dirname "$0")/.."
export XDG_CONFIG_HOME=$(mktemp -d)
cd "$XDG_CONFIG_HOME"
# Mono loads no private key from its store for some keys (about one in fifteen), so a new one is
# made until it does.
until openssl req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 30 -subj "/CN=Jan Kowalski/O=Testowe CA" 2>/dev/null &&
  openssl pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass:test -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 &&
  certmgr -add -c -p test My cert.pfx >/dev/null &&
  csharp -e 'var s = new System.Security.Cryptography.X509Certificates.X509Store("My"); s.Open(0); if (!s.Certificates[0].HasPrivateKey) Environment.Exit(1);'
do rm -rf .mono; done
cd - >/dev/null
python3 stubs/bramka.py 8089 & trap "kill $!" EXIT
sleep 1
"$@"
