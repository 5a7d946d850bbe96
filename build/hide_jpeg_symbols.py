#!/usr/bin/env python3
"""Hides the libjpeg symbols that libOpenCvSharpExtern.so exports (run by Directory.Build.targets).

OpenCvSharp's native library links libjpeg (API 70) statically and exports its symbols. Mono
loads native libraries with RTLD_GLOBAL, and libgdiplus (System.Drawing) brings the system's
libjpeg.so.62 with the same names, so whichever is loaded first takes the other's JPEG calls and
they fail ("Wrong JPEG library version"). Marking the library's own libjpeg symbols hidden in
.dynsym binds its calls to its own copy and keeps them out of every other library's lookup.
Usage: hide_jpeg_symbols.py path/to/libOpenCvSharpExtern.so (the copy in an output folder).
"""
import re, struct, sys

NAMES = re.compile(rb"^(jpeg_|jinit_|jcopy_|jdiv_round_up$|jround_up$|jzero_far$)")
STV_HIDDEN = 2

def main(path):
    with open(path, "r+b") as f:
        elf = bytearray(f.read())
        shoff, = struct.unpack_from("<Q", elf, 0x28)
        shentsize, shnum = struct.unpack_from("<HH", elf, 0x3A)
        sections = [struct.unpack_from("<IIQQQQIIQQ", elf, shoff + i * shentsize) for i in range(shnum)]
        dynsym = next(s for s in sections if s[1] == 11)  # SHT_DYNSYM
        strtab = sections[dynsym[6]][4]
        hidden = 0
        for off in range(dynsym[4], dynsym[4] + dynsym[5], 24):
            name_off, info, other, shndx = struct.unpack_from("<IBBH", elf, off)
            name = elf[strtab + name_off:elf.index(b"\0", strtab + name_off)]
            if shndx != 0 and NAMES.match(name):
                elf[off + 5] = (other & ~3) | STV_HIDDEN
                hidden += 1
        f.seek(0)
        f.write(elf)
    print(f"{path}: {hidden} libjpeg symbols hidden")

if __name__ == "__main__":
    main(sys.argv[1])
