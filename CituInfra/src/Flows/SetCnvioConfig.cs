/*
 * Which side gets CNVio configuration: none, both, CRF or MAC.
 */
namespace CituInfra.Flows;

public enum SetCnvioConfig
{
    None,
    Both,
    Crf,
    Mac
}
