#!/usr/bin/env python3
"""Makes 007's Resource class: python3 resources.py <output .cs file>

Copies Resources/ and AndroidManifest.xml to a work folder beside the output with file names
and file references in lower case (aapt takes no capitals in file names), runs Debian's aapt on
them against the Android framework's resources, and writes R.java's values as C# constants:
class Resource in namespace KazooAndroid, nested partial classes Id, Layout, String and so on.
Names that the first-commit files src/Resource*.cs already declare are left out, so they keep
their values; the Styleable arrays those files assign are declared here.
"""
import os
import re
import shutil
import subprocess
import sys

HERE = os.path.dirname(os.path.abspath(__file__))
FRAMEWORK = "/usr/share/android-framework-res/framework-res.apk"
FILE_TYPES = ("anim", "drawable", "layout", "menu")
CLASSES = {"anim": "Animation", "attr": "Attribute", "bool": "Boolean", "color": "Color",
           "dimen": "Dimension", "drawable": "Drawable", "id": "Id", "integer": "Integer",
           "layout": "Layout", "menu": "Menu", "string": "String", "style": "Style",
           "styleable": "Styleable", "xml": "Xml"}
REFERENCE = re.compile(r"@(%s)/(\w+)" % "|".join(FILE_TYPES))


def lower_references(text):
    return REFERENCE.sub(lambda m: "@%s/%s" % (m.group(1), m.group(2).lower()), text)


def stage(work):
    """Copies the resources to work/res in aapt's form; gives each file type's names by their lower-case form."""
    originals = {}
    for folder in sorted(os.listdir(os.path.join(HERE, "Resources"))):
        os.makedirs(os.path.join(work, "res", folder))
        for name in sorted(os.listdir(os.path.join(HERE, "Resources", folder))):
            base = os.path.splitext(name)[0]
            if base.lower() in originals.setdefault(folder, {}):
                sys.exit("resources.py: %s/%s differs from another file only in case" % (folder, name))
            originals[folder][base.lower()] = base
            with open(os.path.join(HERE, "Resources", folder, name), encoding="utf-8") as f:
                text = lower_references(f.read())
            with open(os.path.join(work, "res", folder, name.lower()), "w", encoding="utf-8") as f:
                f.write(text)
    with open(os.path.join(HERE, "AndroidManifest.xml"), encoding="utf-8") as f:
        text = lower_references(f.read())
    with open(os.path.join(work, "AndroidManifest.xml"), "w", encoding="utf-8") as f:
        f.write(text)
    return originals


def read_r(path):
    """Gives {java type: [(name, value text, is array)]} from aapt's R.java."""
    types, current = {}, None
    text = re.sub(r"/\*.*?\*/", "", open(path, encoding="utf-8").read(), flags=re.S)
    for m in re.finditer(r"class (\w+) \{|static final int(\[\])? (\w+)\s*=\s*(\{[^}]*\}|[^;]+);", text):
        if m.group(1):
            current = types.setdefault(m.group(1), []) if m.group(1) != "R" else None
        else:
            current.append((m.group(3), " ".join(m.group(4).split()), bool(m.group(2))))
    return types


def read_first_commit():
    """Gives the names each class of src/Resource*.cs declares, and the Styleable arrays it assigns."""
    declared, assigned = {}, []
    for name in sorted(os.listdir(os.path.join(HERE, "src"))):
        if not re.match(r"Resource(\.\d)?\.(d|D)esigner\.cs$|Resource\.cs$", name):
            continue
        current = None
        for line in open(os.path.join(HERE, "src", name), encoding="utf-8"):
            m = re.search(r"\bclass (\w+)", line)
            if m and m.group(1) != "Resource":
                current = declared.setdefault(m.group(1), set())
            m = re.search(r"\bconst int (\w+)", line)
            if m:
                current.add(m.group(1))
            m = re.match(r"\s*(\w+) = new int\[\]", line)
            if m:
                assigned.append(m.group(1))
    return declared, assigned


def main():
    output = os.path.abspath(sys.argv[1])
    work = os.path.join(os.path.dirname(output), "aapt")
    shutil.rmtree(work, ignore_errors=True)
    originals = stage(work)
    java = os.path.join(work, "java")
    os.makedirs(java)
    if not shutil.which("aapt") or not os.path.exists(FRAMEWORK):
        sys.exit("resources.py: needs Debian's aapt and android-framework-res (apt-get install aapt android-framework-res)")
    done = subprocess.run(["aapt", "package", "-f", "-m", "-J", java, "-M", os.path.join(work, "AndroidManifest.xml"),
                           "-S", os.path.join(work, "res"), "-I", FRAMEWORK])
    if done.returncode:
        sys.exit(done.returncode)
    r = [os.path.join(d, f) for d, _, fs in os.walk(java) for f in fs if f == "R.java"][0]
    declared, assigned = read_first_commit()
    lines = ["// Made by 007_KazooAndroid/resources.py from Resources/ with aapt; do not edit.",
             "#pragma warning disable 1591", "", "namespace KazooAndroid", "{",
             "    public partial class Resource", "    {"]
    for kind, entries in sorted(read_r(r).items()):
        cls = CLASSES.get(kind, kind.capitalize())
        body = []
        if cls == "Styleable":
            body += ["public static int[] %s;" % name for name in assigned]
        for name, value, is_array in entries:
            name = originals.get(kind, {}).get(name, name)
            if name in declared.get(cls, ()) or (is_array and name in assigned):
                continue
            if is_array:
                body.append("public static int[] %s = new int[] %s;" % (name, value))
            else:
                body.append("public const int %s = %s;" % (name, value))
        lines += ["        public partial class %s" % cls, "        {"]
        lines += ["            " + b for b in body] + ["        }", ""]
    lines[-1:] = ["    }", "}", ""]
    os.makedirs(os.path.dirname(output), exist_ok=True)
    with open(output, "w", encoding="utf-8") as f:
        f.write("\n".join(lines))


if __name__ == "__main__":
    main()
