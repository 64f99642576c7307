//@EVENT_STRUCT_START
typedef struct {
U32 access; //@31:28 master, 17:0 address @enum master: 1 UMAC, 3 LMAC1
U32 periph_data; //@31:0 data
} EVT_WR_S;
//@EVENT_STRUCT_END
//@EVENT_ID_START
 EVT_WR = 0x20,
//@EVENT_ID_END
