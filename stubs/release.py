#!/usr/bin/env python3
"""Lays out a release the way pelroNix reads it from HostPath, computed from the files it is given.

usage: release.py OUT VERSION HOSTPATH STARTFILENAME FILESDIR UPDATER_EXE TOOLUPDATE_EXE
  OUT/Version.txt       the version, plain text
  OUT/ini.txt           the release's JsonClass: each file of FILESDIR with Name, Md5, Path, Length
  OUT/Files/<md5>.txt   each file's bytes
  OUT/Tools/ini.txt     the MD5 of UPDATER_EXE, served as Tools/pelroNix.txt; Tools/ToolUpdate.txt
"""
import datetime, hashlib, json, os, shutil, sys

out, version, host, start, files_dir, updater, tool_update = sys.argv[1:8]


def md5(path):
    with open(path, "rb") as f:
        return hashlib.md5(f.read()).hexdigest()


files = []
os.makedirs(os.path.join(out, "Files"), exist_ok=True)
os.makedirs(os.path.join(out, "Tools"), exist_ok=True)
for folder, _, names in sorted(os.walk(files_dir)):
    for name in sorted(names):
        path = os.path.join(folder, name)
        files.append({"Name": name, "Md5": md5(path), "Length": os.path.getsize(path),
                      "Path": "\\" + os.path.relpath(path, files_dir).replace(os.sep, "\\")})
        shutil.copyfile(path, os.path.join(out, "Files", files[-1]["Md5"] + ".txt"))
info = {"Version": version, "HostPath": host, "UpdateHint": "", "StartFileName": start,
        "UpdateTime": datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S"), "Files": files}
with open(os.path.join(out, "ini.txt"), "w") as f:
    json.dump(info, f)
with open(os.path.join(out, "Version.txt"), "w") as f:
    f.write(version)
with open(os.path.join(out, "Tools", "ini.txt"), "w") as f:
    f.write(md5(updater))
shutil.copyfile(updater, os.path.join(out, "Tools", "pelroNix.txt"))
shutil.copyfile(tool_update, os.path.join(out, "Tools", "ToolUpdate.txt"))
