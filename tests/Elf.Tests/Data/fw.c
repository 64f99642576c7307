/* Source of fw.elf, the small 32-bit firmware image the ELF tests read (committed, so no cross tool is needed):
   gcc -mabi=ilp32 -O1 -c fw.c && ld -m aarch64elf32 -N -T fw.ld -o fw.elf fw.o && rm fw.o */
#define SECTION(name) __attribute__((section(name), aligned(4), used))

SECTION("TRACE_STR_SECTION") const char trace_hello[] = "hello %d\n";
SECTION("TRACE_STR_SECTION") const char trace_done[] = "done";

SECTION(".vectors") const unsigned int vectors[4] = { 0x1000, 0x101, 0x105, 0x109 };
SECTION(".stack") unsigned char stack_area[0x400];
SECTION(".virtual_data") int virtual_table[4] = { 1, 2, 3, 4 };

int g_theLogErrorTable[8] = { 1 };

int fw_main(int x)
{
    return g_theLogErrorTable[x & 7] + x;
}
