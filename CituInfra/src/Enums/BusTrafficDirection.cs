/*
 * The two directions traffic can flow between MAC and CRF.
 */
namespace CituInfra.Enums;
 
public enum BusTrafficDirection
{
	MacToCrf,
	CrfToMac
}
