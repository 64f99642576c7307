/*
 * The four bus kinds, as GetAvailableBusTypes reports them.
 */
namespace CituInfra.Enums;

public enum BusType
{
	BRI,
	RGI,
	CNVIO,
    STEP
}
