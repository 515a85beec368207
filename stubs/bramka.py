#!/usr/bin/env python3
"""Stand-in for the e-Deklaracje gateway: SOAP 1.1 sendDocument, sendUnsignDocument and
requestUPO on 127.0.0.1, for tests and tries. Usage: bramka.py [port]"""
import base64, datetime, hashlib, sys, time, uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer
from xml.sax.saxutils import escape

NS = 'https://bramka.e-deklaracje.mf.gov.pl/xsd'
PODP = '{http://e-deklaracje.mf.gov.pl/Repozytorium/Definicje/Podpis/}'
documents = {}  # refId -> dict(data, status, statusOpis, received, first UPO request time)


def text(root, name):
    return next((e.text for e in root.iter() if e.tag.rsplit('}', 1)[-1] == name), None)


def check(data, signed):
    try:
        root = ET.fromstring(data)
    except ET.ParseError as error:
        return 400, 'Dokument nie jest poprawnym XML: %s' % error
    if signed and root.find('{http://www.w3.org/2000/09/xmldsig#}Signature') is None:
        return 401, 'Dokument nie zawiera podpisu ds:Signature'
    if not signed and root.find(PODP + 'DaneAutoryzujace/' + PODP + 'Kwota') is None:
        return 402, 'Dokument nie zawiera danych autoryzujących'
    return 100, 'Przyjęto dokument do przetwarzania'


def send(request, signed):
    data = base64.b64decode(text(request, 'document') or '')
    status, opis = check(data, signed)
    ref = uuid.uuid4().hex
    documents[ref] = dict(data=data, status=status, statusOpis=opis,
                          received=datetime.datetime.now().isoformat(timespec='seconds'))
    return dict(refId=ref, status=status, statusOpis=opis)


def request_upo(request):
    ref = text(request, 'refId')
    doc = documents.get(ref)
    if doc is None:
        return dict(status=300, statusOpis='Brak dokumentu o podanym numerze referencyjnym')
    if doc['status'] != 100:
        return dict(status=doc['status'], statusOpis=doc['statusOpis'])
    if time.time() - doc.setdefault('first', time.time()) < 5:  # processing takes 5 s
        return dict(status=301, statusOpis='Dokument w trakcie przetwarzania')
    root = ET.fromstring(doc['data'])
    upo = ('<Potwierdzenie><NumerReferencyjny>%s</NumerReferencyjny><SkrotDokumentu>%s</SkrotDokumentu>'
           '<KodFormularza>%s</KodFormularza><NIP>%s</NIP><DataWplyniecia>%s</DataWplyniecia></Potwierdzenie>') % (
        ref, base64.b64encode(hashlib.sha256(doc['data']).digest()).decode(),
        escape(text(root, 'KodFormularza') or ''), escape(text(root, 'NIP') or ''), doc['received'])
    return dict(upo=upo, status=200, statusOpis='Przetwarzanie dokumentu zakończone poprawnie, pobierz UPO')


OPERATIONS = {'sendDocument': lambda r: send(r, True), 'sendUnsignDocument': lambda r: send(r, False),
              'requestUPO': request_upo}


class Handler(BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def do_POST(self):
        body = ET.fromstring(self.rfile.read(int(self.headers['Content-Length'])))
        request = next(e for e in body.iter() if e.tag.rsplit('}', 1)[-1] in OPERATIONS)
        name = request.tag.rsplit('}', 1)[-1]
        fields = ''.join('<b:%s>%s</b:%s>' % (k, escape(str(v)), k) for k, v in OPERATIONS[name](request).items())
        answer = ('<?xml version="1.0" encoding="utf-8"?><s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/">'
                  '<s:Body><b:%sResponse xmlns:b="%s">%s</b:%sResponse></s:Body></s:Envelope>') % (name, NS, fields, name)
        data = answer.encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == '__main__':
    HTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 8089), Handler).serve_forever()
