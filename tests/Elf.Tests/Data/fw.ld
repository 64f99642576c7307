/* Linker script of fw.elf (see fw.c). */
ENTRY(fw_main)
SECTIONS
{
  .vectors 0x0 : { KEEP(*(.vectors)) }
  .text 0x100 : { *(.text*) }
  TRACE_STR_SECTION 0x400000 : { KEEP(*(TRACE_STR_SECTION)) }
  .data 0x800000 : { *(.data*) }
  .stack 0x900000 (NOLOAD) : { *(.stack) }
  .virtual_data 0xC00000 : { *(.virtual_data) }
  /DISCARD/ : { *(.comment) *(.note*) *(.eh_frame) }
  g_lmacDccmStart = ADDR(.data);
  g_physicalLmac1DccmSize = 0x1000;
  g_physicalLmac1DccmStart = 0xA00000;
}
