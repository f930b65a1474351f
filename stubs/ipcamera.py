"""Stand-in for IP cameras (devices) on 127.0.0.x: answers SSDP M-SEARCH, serves each camera's UPnP
description and a small JPEG at its image path (Basic auth when a user is given).

python3 stubs/ipcamera.py --ssdp 127.0.0.1:1900 --camera IP:PORT:MANUFACTURER:IMAGEPATH[:USER:PASSWORD] ...
"""
import argparse, base64, socket, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

JPEG = b'\xff\xd8\xff\xd9'
DESCRIPTION = ('<?xml version="1.0"?><root xmlns="urn:schemas-upnp-org:device-1-0"><device>'
               '<manufacturer>%s</manufacturer><presentationURL>http://%s:%s/</presentationURL></device></root>')


def serve_camera(ip, port, manufacturer, image_path, user=None, password=''):
    class Camera(BaseHTTPRequestHandler):
        def do_GET(self):
            if self.path == '/description.xml':
                self.answer(200, 'text/xml', (DESCRIPTION % (manufacturer, ip, port)).encode())
            elif self.path != image_path:
                self.answer(404, 'text/plain', b'')
            elif user and self.headers.get('Authorization') != 'Basic ' + base64.b64encode(('%s:%s' % (user, password)).encode()).decode():
                self.answer(401, 'text/plain', b'', ('WWW-Authenticate', 'Basic realm="camera"'))
            else:
                self.answer(200, 'image/jpeg', JPEG)

        def answer(self, status, content_type, body, *headers):
            self.send_response(status)
            for header in (('Content-Type', content_type), ('Content-Length', str(len(body)))) + headers:
                self.send_header(*header)
            self.end_headers()
            self.wfile.write(body)

    threading.Thread(target=ThreadingHTTPServer((ip, int(port)), Camera).serve_forever, daemon=True).start()


parser = argparse.ArgumentParser()
parser.add_argument('--ssdp', required=True)
parser.add_argument('--camera', action='append', required=True)
args = parser.parse_args()
cameras = [camera.split(':') for camera in args.camera]
for camera in cameras:
    if not camera[0].startswith('127.'):
        parser.error('cameras bind 127.0.0.x addresses only')
    serve_camera(*camera)
ssdp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
ssdp.bind((args.ssdp.split(':')[0], int(args.ssdp.split(':')[1])))
while True:
    request, sender = ssdp.recvfrom(2048)
    if request.startswith(b'M-SEARCH'):
        for ip, port, *_ in cameras:
            ssdp.sendto(('HTTP/1.1 200 OK\r\nST: upnp:rootdevice\r\nLOCATION: http://%s:%s/description.xml\r\n\r\n' % (ip, port)).encode(), sender)
