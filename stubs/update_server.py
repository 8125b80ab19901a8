#!/usr/bin/env python3
"""Stand-in for the BKLiveREC update server (the one outside part of DorleNex.Updater).

It publishes a release from a folder and serves it on 127.0.0.1 only, at the address that
LastVersionXmlUrl in src/Properties/Resources.resx names:
  RELEASE/release.json  Name, Version, ReleaseData, Description (lines), ConflictProcess
                        ({process: ExitType}), and the file lists Ziped, ZipAndEncrypted, Hide
  RELEASE/files/...     the release's files; a file in a sub-folder goes to that Site
For each file it computes the MD5 and size, packs it with `zip` (`zip -P` with the updater's
password for ZipAndEncrypted) where asked, and writes the release XML and the file list XML,
with URLs back to itself. Serving is Python's static file server; queries are ignored.

usage: python3 stubs/update_server.py RELEASE [--out DIR]   (DIR: where the release is published)
"""
import argparse, hashlib, http.server, json, os, shutil, subprocess, sys, tempfile, urllib.parse
import xml.etree.ElementTree as ET
from functools import partial

HERE = os.path.dirname(os.path.abspath(__file__))
RESX = os.path.join(HERE, "..", "src", "Properties", "Resources.resx")
ZIP_PASSWORD = "ZIP_PASSWORD_PLACEHOLDER"  # the password MainFormNew opens ZipAndEncrypted files with
ST_TYPES = {"Ziped": 1, "ZipAndEncrypted": 2}


def last_version_url():
    for data in ET.parse(RESX).getroot().iter("data"):
        if data.get("name") == "LastVersionXmlUrl":
            return urllib.parse.urlsplit(data.findtext("value").strip())
    sys.exit("LastVersionXmlUrl not found in " + RESX)


def write_xml(root, path):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    ET.ElementTree(root).write(path, encoding="utf-8", xml_declaration=True)


def publish(release, out, url):
    conf = json.load(open(os.path.join(release, "release.json"), encoding="utf-8"))
    base = "%s://%s" % (url.scheme, url.netloc)
    rel_dir = "%s/%s" % (os.path.dirname(url.path).strip("/"), conf["Version"])
    files_root = ET.Element("VersionFiles")
    conflict = ET.SubElement(files_root, "ConflictProcess")
    for name, exit_type in conf.get("ConflictProcess", {}).items():
        ET.SubElement(conflict, "Process", ExitType=exit_type).text = name
    src_root = os.path.join(release, "files")
    number = 0
    for folder, _, names in sorted(os.walk(src_root)):
        site = os.path.relpath(folder, src_root).replace(os.sep, "/")
        group = ET.SubElement(files_root, "Files", Site="/" if site == "." else site)
        for name in sorted(names):
            rel = name if site == "." else site + "/" + name
            path = os.path.join(folder, name)
            st_type = next((v for k, v in ST_TYPES.items() if rel in conf.get(k, [])), 0)
            served = "%s/files/%s%s" % (rel_dir, rel, ".zip" if st_type else "")
            target = os.path.join(out, served)
            os.makedirs(os.path.dirname(target), exist_ok=True)
            if st_type:
                password = ["-P", ZIP_PASSWORD] if st_type == 2 else []
                subprocess.run(["zip", "-q", "-j", *password, target, path], check=True)
            else:
                shutil.copyfile(path, target)
            number += 1
            ET.SubElement(group, "File", Name=name, Hash=hashlib.md5(open(path, "rb").read()).hexdigest(),
                          Size=str(os.path.getsize(path)), StType=str(st_type), SkNum=str(number),
                          Hide=str(rel in conf.get("Hide", []))).text = "%s/%s" % (base, urllib.parse.quote(served))
    manifest = "%s/Files.xml" % rel_dir
    write_xml(files_root, os.path.join(out, manifest))

    update_root = ET.Element("UpdateInfo")
    update = ET.SubElement(update_root, "Update")
    ET.SubElement(update, "Name").text = conf.get("Name", "")
    product = ET.SubElement(update, "Product")
    ET.SubElement(product, "GenericName").text = "BKLiveREC"
    ET.SubElement(product, "ReleaseData").text = conf.get("ReleaseData", "")
    ET.SubElement(update, "Version").text = conf["Version"]
    ET.SubElement(update, "FilesManifest").text = "%s/%s" % (base, manifest)
    description = ET.SubElement(update, "Description")
    for line in conf.get("Description", []):
        ET.SubElement(description, "TextLine").text = line
    write_xml(update_root, os.path.join(out, url.path.lstrip("/")))


def main():
    parser = argparse.ArgumentParser(description="Update server stand-in for DorleNex.Updater")
    parser.add_argument("release", help="folder with release.json and files/")
    parser.add_argument("--out", help="folder to publish into (default: a new temporary folder)")
    args = parser.parse_args()
    url = last_version_url()
    out = os.path.abspath(args.out or tempfile.mkdtemp(prefix="bklive-release-"))
    publish(args.release, out, url)
    handler = partial(http.server.SimpleHTTPRequestHandler, directory=out)
    server = http.server.ThreadingHTTPServer(("127.0.0.1", url.port), handler)
    print("published %s into %s, serving %s" % (args.release, out, url.geturl()), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
