//@EVENT_STRUCT_START
typedef struct {
U32 systime; //@31:0 systime.d
U32 value; //@31:16 hi.d, 15:0 lo.d
} EVT_TEST_S;
//@EVENT_STRUCT_END
//@EVENT_ID_START
 EVT_TEST = 0x81,
//@EVENT_ID_END
