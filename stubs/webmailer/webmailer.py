# A small working stand-in for the remote "webmailer" service that src/ObteZo/AppManager.cs talks
# to (XML packets POSTed over HTTP) and for its FTP photo upload, both on 127.0.0.1 only.
#
# Run it in the foreground until killed:
#   /usr/bin/python3 stubs/webmailer/webmailer.py --data DIR [--http-port 8765] [--ftp-port 2121]
# and point App.config at it:
#   webServiceUrl      = http://127.0.0.1:8765/register/webmailer.asp
#   webServiceImageUrl = ftp://127.0.0.1:2121
#
# DIR receives outbox/ (one text file a mail), uploads/ (FTP uploads) and state.json.
# Prices and point limits come from prices.txt and points.txt next to this file.
# Nothing is ever paid unless a test calls POST /test/paid (see handle_test_paid).

import argparse
import base64
import datetime
import html
import json
import logging
import os
import re
import secrets
import threading
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape
from xml.etree import ElementTree

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

# The FTP account named by FTP_USERNAME and FTP_PASSWORD in src/ObteZo/AppManager.cs.
FTP_USERNAME = "mibeno"
FTP_PASSWORD = "FTP_PASSWORD_PLACEHOLDER"

HERE = os.path.dirname(os.path.abspath(__file__))
SERVICE_FROM = "Mibeno webmailer <noreply@127.0.0.1>"


def now_text():
    return datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S")


def load_table(path):
    """Reads "NAME VALUE" lines, skipping blank lines and # comments."""
    table = {}
    with open(path, encoding="utf-8") as f:
        for line in f:
            line = line.split("#", 1)[0].strip()
            if line:
                name, value = line.split(None, 1)
                table[name] = value.strip()
    return table


def field(packet, tag):
    """The text of <tag>...</tag>, or "" for <tag /> or a missing tag, read with an XML parser."""
    node = ElementTree.fromstring(packet.encode("utf-8")).find(".//" + tag)
    return (node.text or "").strip() if node is not None else ""


def answer(message, tags=()):
    """A reply as the callers in AppManager read it: <message> first, then extra tags."""
    body = "<message>%s</message>" % escape(str(message))
    for name, value in tags:
        body += "<%s>%s</%s>" % (name, escape(str(value)), name)
    return '<?xml version="1.0" encoding="utf-8"?><mibeno><service>' + body + "</service></mibeno>"


def b64_text(value):
    """Decodes a base64 field the program made with its default code page."""
    try:
        raw = base64.b64decode(value, validate=True)
    except ValueError:
        return value
    try:
        return raw.decode("utf-8")
    except UnicodeDecodeError:
        return raw.decode("cp1252", errors="replace")


def b64_url(url):
    # The URL is pure ASCII (urlencode escapes the rest), so every code page decodes it alike.
    return base64.b64encode(url.encode("ascii")).decode("ascii")


def one_year_after(day):
    try:
        return day.replace(year=day.year + 1)
    except ValueError:  # 29 February
        return day.replace(year=day.year + 1, day=28)


class Webmailer:
    def __init__(self, data_dir, http_port, ftp_port):
        self.data_dir = data_dir
        self.base_url = "http://127.0.0.1:%d" % http_port
        self.ftp_url = "ftp://127.0.0.1:%d" % ftp_port
        self.outbox = os.path.join(data_dir, "outbox")
        self.uploads = os.path.join(data_dir, "uploads")
        self.state_file = os.path.join(data_dir, "state.json")
        os.makedirs(self.outbox, exist_ok=True)
        os.makedirs(self.uploads, exist_ok=True)
        self.prices = load_table(os.path.join(HERE, "prices.txt"))
        self.points = load_table(os.path.join(HERE, "points.txt"))
        self.lock = threading.Lock()
        self.state = {
            "receipts": {},    # receipt key -> {"gift": bool, "issued": time}
            "paid": {},        # receipt key -> licence record, set only by POST /test/paid
            "images": [],      # image names handed out
            "usage": [],       # usage reports
            "tokens": {},      # verification token -> email
            "verified": [],    # emails whose verification link was opened
        }
        if os.path.exists(self.state_file):
            with open(self.state_file, encoding="utf-8") as f:
                self.state.update(json.load(f))

    def save(self):
        """Writes the state; called with the lock held."""
        tmp = self.state_file + ".tmp"
        with open(tmp, "w", encoding="utf-8") as f:
            json.dump(self.state, f, indent=2)
        os.replace(tmp, self.state_file)

    def fresh(self, prefix, taken, nbytes=8):
        while True:
            name = prefix + secrets.token_hex(nbytes).upper()
            if name not in taken:
                return name

    def write_mail(self, kind, to, sender, subject, body):
        with self.lock:
            n = len(os.listdir(self.outbox)) + 1
            while True:
                path = os.path.join(self.outbox, "%04d-%s.txt" % (n, kind))
                if not os.path.exists(path):
                    break
                n += 1
            with open(path, "w", encoding="utf-8") as f:
                f.write("To: %s\nFrom: %s\nSubject: %s\nDate: %s\n\n%s\n"
                        % (to, sender, subject, now_text(), body))
        logging.info("mail %s to %s", os.path.basename(path), to)

    # --- one handler for each <type> that makeXMLPacket builds ---

    def heartbeat(self, p):
        return answer(now_text())

    def price(self, p):
        currency = field(p, "currency").upper()
        if currency not in self.prices:
            return answer("ERROR: no price for currency %s" % currency)
        return answer(self.prices[currency])

    def points_limit(self, p):
        name = field(p, "points")
        if name not in self.points:
            return answer("ERROR: unknown points parameter %s" % name)
        return answer(self.points[name])

    def receipt(self, p, gift=False):
        with self.lock:
            key = self.fresh("GK" if gift else "RK", self.state["receipts"])
            self.state["receipts"][key] = {"gift": gift, "issued": now_text()}
            self.save()
        return answer(key)

    def gift_receipt(self, p):
        return self.receipt(p, gift=True)

    def imagename(self, p):
        with self.lock:
            name = self.fresh("IMG", set(self.state["images"]), 6)
            self.state["images"].append(name)
            self.save()
        return answer(name)

    def usage(self, p):
        report = {"time": now_text(), "installation_id": field(p, "installation_id")}
        for name in ("application_starts", "rotations", "emails", "prints", "renames"):
            report["number_of_" + name] = field(p, "number_of_" + name)
        with self.lock:
            self.state["usage"].append(report)
            self.save()
        return answer("OK")

    def paypal(self, p):
        query = urllib.parse.urlencode({
            "mode": field(p, "payment_gateway_mode") or "TEST",
            "amount": field(p, "payment_amount"),
            "currency": field(p, "currency_code"),
            "type": field(p, "payment_type"),
            "return_url": b64_text(field(p, "return_url")),
            "cancel_url": b64_text(field(p, "cancel_url")),
        })
        return answer(b64_url(self.base_url + "/pay/paypal?" + query))

    def itelebill_url(self, p):
        # The program appends "&config[...]=..." to this, so it already holds a "?".
        query = urllib.parse.urlencode({"mode": field(p, "payment_gateway_mode") or "TEST"})
        return answer(b64_url(self.base_url + "/pay/sms?" + query))

    def send_verify_email(self, p):
        email = field(p, "email_to")
        if not email:
            return answer("ERROR: no email address")
        with self.lock:
            token = self.fresh("", self.state["tokens"])
            self.state["tokens"][token] = email
            self.save()
        link = self.base_url + "/verify?" + urllib.parse.urlencode({"email": email, "token": token})
        self.write_mail("verify", email, SERVICE_FROM, "Please verify your email address for Mibeno",
                        "Open this link to verify your email address:\n%s" % link)
        return answer("Verification email sent")

    def verify_email_address(self, p):
        email = field(p, "email_from").lower()
        with self.lock:
            verified = email and email in self.state["verified"]
        return answer("Validated" if verified else "Not validated")

    def mail_from_packet(self, p, kind, extra=""):
        to = field(p, "email_to")
        if not to:
            return None
        self.write_mail(kind, to, field(p, "email_from"), field(p, "email_subject"),
                        field(p, "email_msg") + extra)
        return to

    def friends(self, p):
        if not self.mail_from_packet(p, "friend"):
            return answer("ERROR: no recipient")
        return answer("Email sent")

    def photomailer(self, p):
        image = field(p, "email_image")
        if not image:
            return answer("ERROR: no image")
        extra = "\n\nImage: %s\nImage URL: %s/%s" % (image, self.ftp_url, image)
        if not self.mail_from_packet(p, "photo", extra):
            return answer("ERROR: no recipient")
        return answer("Email sent")

    def promotions(self, p):
        extra = "\n\nGift reference: %s" % field(p, "gift_receipt_key")
        if not self.mail_from_packet(p, "gift", extra):
            return answer("ERROR: no recipient")
        return answer("Promotion sent")

    def licence(self, key, p, method=None):
        """The paid record of a receipt key, giving it an installation id on first use."""
        with self.lock:
            record = self.state["paid"][key]
            if not record["installation_id"]:
                record["installation_id"] = (field(p, "installation_id")
                                             or self.fresh("INST", {}, 6))
            record["method"] = method or record["method"]
            self.save()
            return dict(record)

    def paid_key(self, key, gift):
        with self.lock:
            record = self.state["paid"].get(key)
            return bool(key) and record is not None and record["gift"] == gift

    def payments(self, p):
        key = field(p, "receipt_key")
        if not self.paid_key(key, gift=False):
            return answer("Payment not received")
        r = self.licence(key, p)
        return answer("Payment received", [
            ("licence_type", r["licence_type"]), ("licence_code", r["licence_code"]),
            ("installation_id", r["installation_id"]), ("receipt_key", key),
            ("next_renewal_date", r["next_renewal_date"]),
            ("last_renewal_date", r["last_renewal_date"]),
            ("last_payment_method", r["method"]),
            ("number_of_renewals", r["number_of_renewals"])])

    def gift_payments(self, p):
        if not self.paid_key(field(p, "gift_receipt_key"), gift=True):
            return answer("Gift payment not received")
        return answer("Gift payment received")

    def creditcard(self, p):
        # Card details are never stored or checked; only a receipt marked paid is "processed".
        if self.paid_key(field(p, "receipt_key"), gift=False):
            key = field(p, "receipt_key")
        elif self.paid_key(field(p, "gift_receipt_key"), gift=True):
            key = field(p, "gift_receipt_key")
        else:
            return answer("Creditcard declined")
        r = self.licence(key, p, method="Creditcard")
        return answer("Creditcard processed and product licenced", [
            ("installation_id", r["installation_id"]), ("licence_type", r["licence_type"]),
            ("licence_code", r["licence_code"]), ("last_renewal_date", r["last_renewal_date"]),
            ("number_of_renewals", r["number_of_renewals"]),
            ("next_renewal_date", r["next_renewal_date"]),
            ("last_payment_method", r["method"])])

    def promotions_claim(self, p):
        # Standing in for the licence server, which knows no promotion codes.
        return answer("Promotion code not valid")

    HANDLERS = {
        "Heartbeat": heartbeat, "Price": price, "Points": points_limit,
        "Receipt": receipt, "Gift Receipt": gift_receipt, "Imagename": imagename,
        "Usage": usage, "Paypal": paypal, "itelebillURL": itelebill_url,
        "Send verify email": send_verify_email, "Verify email address": verify_email_address,
        "Friends": friends, "Photomailer": photomailer, "Promotions": promotions,
        "Creditcard": creditcard, "Payments": payments, "Gift payments": gift_payments,
        "Promotions claim": promotions_claim,
    }

    def handle_packet(self, packet):
        try:
            kind = field(packet, "type")
        except ElementTree.ParseError as e:
            return answer("ERROR: the packet is not well-formed XML: %s" % e)
        handler = self.HANDLERS.get(kind)
        reply = handler(self, packet) if handler else answer("ERROR: unknown type %s" % kind)
        logging.info("%s -> %s", kind, re.search(r"<message>(.*?)</message>", reply).group(1))
        return reply

    # --- pages of its own on the same HTTP server ---

    def open_verify_link(self, q):
        email, token = q.get("email", ""), q.get("token", "")
        with self.lock:
            known = self.state["tokens"].get(token, "")
            if not token or known.lower() != email.lower():
                return 404, page("Email verification", "<p>This verification link is not valid.</p>")
            if email.lower() not in self.state["verified"]:
                self.state["verified"].append(email.lower())
                self.save()
        return 200, page("Email verification",
                         "<p>Your email address %s has been verified.</p>" % html.escape(email))

    def handle_test_paid(self, q):
        """Test-only: POST /test/paid receipt_key=KEY [gift=1] [method=PayPal|SMS].

        Marks a receipt key the stand-in issued as paid. Without receipt_key it marks the
        latest issued key of that kind (gift=1 for gift receipts).
        """
        gift_given = "gift" in q
        gift = q.get("gift", "").lower() in ("1", "true", "yes")
        key = q.get("receipt_key", "")
        with self.lock:
            receipts = self.state["receipts"]
            if not key:
                keys = [k for k, v in receipts.items() if v["gift"] == gift]
                if not keys:
                    return 404, {"error": "no %sreceipt key issued yet" % ("gift " if gift else "")}
                key = keys[-1]
            if key not in receipts:
                return 404, {"error": "unknown receipt key %s" % key}
            if gift_given and receipts[key]["gift"] != gift:
                return 400, {"error": "receipt key %s is %sa gift receipt"
                                      % (key, "" if receipts[key]["gift"] else "not ")}
            gift = receipts[key]["gift"]
            if key not in self.state["paid"]:
                today = datetime.date.today()
                self.state["paid"][key] = {
                    "gift": gift, "method": q.get("method", "PayPal"),
                    "licence_type": "Licenced",
                    "licence_code": "MBN-" + "-".join(secrets.token_hex(2).upper() for _ in range(4)),
                    "installation_id": "",
                    "last_renewal_date": today.isoformat(),
                    "next_renewal_date": one_year_after(today).isoformat(),
                    "number_of_renewals": "0",
                    "paid": now_text()}
                self.save()
            return 200, dict(self.state["paid"][key], receipt_key=key)


def page(title, body):
    return ("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>%s</title></head>"
            "<body><h1>%s</h1>%s</body></html>" % (html.escape(title), html.escape(title), body))


def payment_page(title, q):
    rows = "".join("<tr><th>%s</th><td>%s</td></tr>" % (html.escape(k), html.escape(v))
                   for k, v in q.items())
    links = "".join('<p><a href="%s">%s</a></p>' % (html.escape(q[k], quote=True), label)
                    for k, label in (("return_url", "Return to shop"), ("cancel_url", "Cancel"))
                    if q.get(k))
    return page(title, "<table>%s</table>%s<p>This is a stand-in: no money is taken here.</p>"
                % (rows, links))


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"   # so the .NET client's "Expect: 100-continue" is answered
    service = None                  # the Webmailer, set in main()

    def read_body(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            data = b""
            while True:
                size = int(self.rfile.readline().split(b";")[0], 16)
                if size == 0:
                    while self.rfile.readline().strip():
                        pass
                    return data
                data += self.rfile.read(size)
                self.rfile.readline()
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def reply(self, status, content_type, text):
        data = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def query(self):
        url = urllib.parse.urlsplit(self.path)
        return url.path, dict(urllib.parse.parse_qsl(url.query))

    def do_POST(self):
        path, q = self.query()
        body = self.read_body().decode("utf-8", errors="replace")
        if path == "/test/paid":
            q.update(urllib.parse.parse_qsl(body))
            status, result = self.service.handle_test_paid(q)
            self.reply(status, "application/json", json.dumps(result))
        elif path.startswith("/test/"):
            self.reply(404, "text/plain", "not found\n")
        else:
            self.reply(200, "text/xml", self.service.handle_packet(body))

    def do_GET(self):
        path, q = self.query()
        if path == "/verify":
            status, text = self.service.open_verify_link(q)
            self.reply(status, "text/html", text)
        elif path == "/pay/paypal":
            self.reply(200, "text/html", payment_page("PayPal checkout (stand-in)", q))
        elif path == "/pay/sms":
            self.reply(200, "text/html", payment_page("Pay by SMS (stand-in)", q))
        else:
            self.reply(404, "text/plain", "not found\n")


def start_ftp(port, uploads):
    authorizer = DummyAuthorizer()
    authorizer.add_user(FTP_USERNAME, FTP_PASSWORD, uploads, perm="elradfmw")
    handler = type("UploadHandler", (FTPHandler,), {"authorizer": authorizer})
    server = FTPServer(("127.0.0.1", port), handler)
    threading.Thread(target=server.serve_forever, daemon=True).start()
    return server


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the webmailer service and its FTP.")
    parser.add_argument("--data", required=True, help="folder for outbox/, uploads/, state.json")
    parser.add_argument("--http-port", type=int, default=8765)
    parser.add_argument("--ftp-port", type=int, default=2121)
    args = parser.parse_args()
    logging.basicConfig(level=logging.INFO, format="%(asctime)s %(message)s")

    os.makedirs(args.data, exist_ok=True)
    Handler.service = Webmailer(os.path.abspath(args.data), args.http_port, args.ftp_port)
    start_ftp(args.ftp_port, Handler.service.uploads)
    httpd = ThreadingHTTPServer(("127.0.0.1", args.http_port), Handler)
    logging.info("webmailer on http://127.0.0.1:%d, ftp on 127.0.0.1:%d, data in %s",
                 args.http_port, args.ftp_port, args.data)
    try:
        httpd.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
