//@EVENT_STRUCT_START
typedef struct {
U32 systime; //@31:0 systime.d
U32 state; //@31:8 code.d, 7:0 step.d
} EVT_BOOT_S;
//@EVENT_STRUCT_END
//@EVENT_ID_START
 EVT_BOOT = 0x10,
//@EVENT_ID_END
