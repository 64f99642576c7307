/*
 * Lists the kinds of ELF image recognised, ending with a NotDefined member.
 */
namespace Elf.Core.API.ElfImage
{
    public enum ElfImageType
    {
        Lmac,
        Lmac2,
        Umac,
        Tcm,
        Rcm,
        Tcm2,
        Rcm2,
        Iml,
        BluetoothOxe,
        Bluetooth,
        NotDefined
    }
}
