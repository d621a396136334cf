"""Stand-in for the web application that serves the document to sign and the credentials, and receives
the signed upload (a host we don't have). Python 3, standard library only, bound to 127.0.0.1.

python3 stubs/servidor.py PUERTO DOCUMENTO [--credenciales ARCHIVO] [--emisor TEXTO] [--usuario USUARIO:CLAVE] [--salida CARPETA]
"""
import argparse
import base64
import email
import email.policy
import http.server
import tempfile

opciones = argparse.ArgumentParser()
opciones.add_argument("puerto", type=int)
opciones.add_argument("documento")
opciones.add_argument("--credenciales")
opciones.add_argument("--emisor")
opciones.add_argument("--usuario")
opciones.add_argument("--salida", default=".")
opciones = opciones.parse_args()


def leer(ruta):
    with open(ruta, "rb") as archivo:
        return archivo.read()


def partes(tipo, cuerpo):
    """Los campos de un cuerpo multipart/form-data: nombre -> bytes."""
    mensaje = email.message_from_bytes(b"Content-Type: " + tipo.encode() + b"\r\n\r\n" + cuerpo, policy=email.policy.HTTP)
    if not mensaje.is_multipart():
        return {}
    return {p.get_param("name", header="content-disposition"): p.get_payload(decode=True) for p in mensaje.iter_parts()}


class Manejador(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        cuerpo = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        campos = partes(self.headers.get("Content-Type", ""), cuerpo)
        cabeceras = {}
        if opciones.usuario and self.headers.get("Authorization") != "Basic " + base64.b64encode(opciones.usuario.encode()).decode():
            estado, respuesta = 401, b""
            cabeceras["WWW-Authenticate"] = 'Basic realm="servidor"'
        elif self.path == "/xml":
            emisor = campos.get("issuer")
            if emisor is None:
                estado, respuesta = 200, b"<Error>Falta el emisor</Error>"
            elif opciones.emisor and opciones.emisor not in emisor.decode("utf-8", "replace"):
                estado, respuesta = 200, b"<Error>Emisor no aceptado</Error>"
            else:
                estado, respuesta = 200, leer(opciones.documento)
        elif self.path == "/credenciales" and opciones.credenciales:
            estado, respuesta = 200, leer(opciones.credenciales)
        elif self.path == "/subir":
            if "xmlFile" in campos:
                with tempfile.NamedTemporaryFile(dir=opciones.salida, prefix="firmado-", suffix=".xml", delete=False) as archivo:
                    archivo.write(campos["xmlFile"])
                estado, respuesta = 200, b"OK"
            else:
                estado, respuesta = 400, b"Falta xmlFile"
        else:
            estado, respuesta = 404, b""
        print(self.command, self.path, estado, "Cookie:", self.headers.get("Cookie"),
              "Authorization:", self.headers.get("Authorization"), flush=True)
        self.send_response(estado)
        for nombre, valor in cabeceras.items():
            self.send_header(nombre, valor)
        self.send_header("Content-Type", "text/xml")
        self.send_header("Content-Length", str(len(respuesta)))
        self.end_headers()
        self.wfile.write(respuesta)

    def log_message(self, formato, *args):
        pass


http.server.HTTPServer(("127.0.0.1", opciones.puerto), Manejador).serve_forever()
