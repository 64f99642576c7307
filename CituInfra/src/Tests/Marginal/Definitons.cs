/*
 * Holds compile-time constants for marginal tests: paired MIN/MAX bounds for transmit and receive
 * clock settings, confidence levels per group, minimum scores for EXCELLENT, GOOD and POOR
 * ratings, two lane bit rates and an exponent. The class has no methods or state, and every member
 * is a const, so each use site gets the value inlined. Every MIN bound here is 0.
 */
namespace CituInfra.Tests.Marginal;

internal class Definitons
    {
    //Tx
    public const int MIN_TX_CLOCK_DELAY_VALUE = 0;
    /// <summary>
    /// Delay bounds 0..7 cover the eight values of a 3-bit unsigned number, and the 0..15 bounds
    /// below cover the sixteen values of a 4-bit one.
    /// </summary>
    public const int MAX_TX_CLOCK_DELAY_VALUE = 7;
    public const int MIN_TX_CLOCK_AMPLITUDE_VALUE = 0;
    public const int MAX_TX_CLOCK_AMPLITUDE_VALUE = 15;
    public const int MIN_TX_CLOCK_COMMON_LEVEL_VALUE = 0;
    public const int MAX_TX_CLOCK_COMMON_LEVEL_VALUE = 15;

    //Hrp
    public const int MIN_TX_CLOCK_AMPLITUDE_VALUE_HRP = 0;
    /// <summary>
    /// Unlike the other Tx maxima, 36 is not one less than a power of two.
    /// </summary>
    public const int MAX_TX_CLOCK_AMPLITUDE_VALUE_HRP = 36;


    //Rx

    public const int MIN_RX_CLOCK_DELAY_VALUE = 0;
    public const int MAX_RX_CLOCK_DELAY_VALUE = 7;
    public const int MIN_RX_DATA_DELAY_VALUE = 0;
    public const int MAX_RX_DATA_DELAY_VALUE = 7;
    public const int MIN_RX_CLOCK_COMMON_LEVEL_VALUE = 0;
    public const int MAX_RX_CLOCK_COMMON_LEVEL_VALUE = 7;
    public const int MIN_RX_CLOCK_DELAY_D0_VALUE = 0;
    /// <summary>
    /// The D0 and D1 delay bounds widen to 0..31 (five bits), and the MAGNETAR variants below use
    /// the same range.
    /// </summary>
    public const int MAX_RX_CLOCK_DELAY_D0_VALUE = 31;
    public const int MIN_RX_CLOCK_DELAY_D1_VALUE = 0;
    public const int MAX_RX_CLOCK_DELAY_D1_VALUE = 31;

    public const int MIN_RX_CLOCK_DELAY_D0_MAGNETAR_VALUE = 0;
    public const int MAX_RX_CLOCK_DELAY_D0_MAGNETAR_VALUE = 31;
    public const int MIN_RX_CLOCK_DELAY_D1_MAGNETAR_VALUE = 0;
    public const int MAX_RX_CLOCK_DELAY_D1_MAGNETAR_VALUE = 31;

    public const int MIN_RX_CLOCK_DELAY_D0_SOLAR_F_VALUE = 0;
    /// <summary>
    /// The SOLAR_F bounds reach 63, which is twice the MAGNETAR maximum plus one.
    /// </summary>
    public const int MAX_RX_CLOCK_DELAY_D0_SOLAR_F_VALUE = 63;
    public const int MIN_RX_CLOCK_DATA_D0_SOLAR_F_VALUE= 0;
    public const int MAX_RX_CLOCK_DATA_D0_SOLAR_F_VALUE = 63;
    public const int MIN_RX_CLOCK_DELAY_D1_SOLAR_F_VALUE = 0;
    public const int MAX_RX_CLOCK_DELAY_D1_SOLAR_F_VALUE = 63;
    public const int MIN_RX_CLOCK_DATA_D1_SOLAR_F_VALUE = 0;
    public const int MAX_RX_CLOCK_DATA_D1_SOLAR_F_VALUE = 63;

    public const int MIN_RX_CLOCK_DELAY_D0P0_VALUE = 0;
    /// <summary>
    /// The P0 and P90 bounds for each lane reach 255, the largest value one byte holds.
    /// </summary>
    public const int MAX_RX_CLOCK_DELAY_D0P0_VALUE = 255;
    public const int MIN_RX_CLOCK_DELAY_D0P90_VALUE = 0;
    public const int MAX_RX_CLOCK_DELAY_D0P90_VALUE = 255;
    public const int MIN_RX_CLOCK_DELAY_D1P0_VALUE = 0;
    public const int MAX_RX_CLOCK_DELAY_D1P0_VALUE = 255;
    public const int MIN_RX_CLOCK_DELAY_D1P90_VALUE = 0;
    public const int MAX_RX_CLOCK_DELAY_D1P90_VALUE = 255;

    //Common
    public const int MARGINAL_HRP_CONFIDENCE_LEVEL_LOW = 4;
    /// <summary>
    /// Levels rise LOW &lt; MEDIUM &lt; HIGH, and each JFP level is about double the matching HRP
    /// one (8/4, 41/21, 600/300).
    /// </summary>
    public const int MARGINAL_HRP_CONFIDENCE_LEVEL_MEDIUM = 21;
    public const int MARGINAL_HRP_CONFIDENCE_LEVEL_HIGH = 300;
    public const int MARGINAL_JFP_CONFIDENCE_LEVEL_LOW = 8;
    public const int MARGINAL_JFP_CONFIDENCE_LEVEL_MEDIUM = 41;
    public const int MARGINAL_JFP_CONFIDENCE_LEVEL_HIGH = 600;

    //HRP
    public const int MARGINAL_HRP_QSR_MIN_FOR_EXCELLENT = 11;
    /// <summary>
    /// Minima fall from EXCELLENT to POOR, and GOOD and POOR share 7, so any score meeting GOOD
    /// also meets POOR.
    /// </summary>
    public const int MARGINAL_HRP_QSR_MIN_FOR_GOOD = 7; 
    public const int MARGINAL_HRP_QSR_MIN_FOR_POOR = 7; 
    public const int MARGINAL_QSR_HRP_MIN_FOR_EXCELLENT = 5;
    public const int MARGINAL_QSR_HRP_MIN_FOR_GOOD = 3; 
    public const int MARGINAL_QSR_HRP_MIN_FOR_POOR = 3; 

    //JFP
    public const int MARGINAL_JFP_QSR_MIN_FOR_EXCELLENT = 11;
    public const int MARGINAL_JFP_QSR_MIN_FOR_GOOD = 7; 
    public const int MARGINAL_JFP_QSR_MIN_FOR_POOR = 7; 
    /// <summary>
    /// The PNJ minima step down by one per rating: 4, 3, 2.
    /// </summary>
    public const int MARGINAL_JFP_PNJ_MIN_FOR_EXCELLENT = 4; 
    public const int MARGINAL_JFP_PNJ_MIN_FOR_GOOD = 3; 
    public const int MARGINAL_JFP_PNJ_MIN_FOR_POOR = 2;

    //GFP
    public const int MARGINAL_GfP_SOLAR_MIN_FOR_EXCELLENT = 6;
    public const int MARGINAL_GfP_SOLAR_MIN_FOR_GOOD = 4; 
    public const int MARGINAL_GfP_SOLAR_MIN_FOR_POOR = 4;
    public const int MARGINAL_GfP_MAGNETAR_MIN_FOR_EXCELLENT = 4;
    public const int MARGINAL_GfP_MAGNETAR_MIN_FOR_GOOD = 3; 
    public const int MARGINAL_GfP_MAGNETAR_MIN_FOR_POOR = 2;

    /// <summary>
    /// SLEEP levels ascend 4, 10, 60, and LOW equals the HRP LOW level.
    /// </summary>
    public const int MARGINAL_SLEEP_CONFIDENCE_LEVEL_LOW = 4;
    public const int MARGINAL_SLEEP_CONFIDENCE_LEVEL_MEDIUM = 10;
    public const int MARGINAL_SLEEP_CONFIDENCE_LEVEL_HIGH = 60;

    //Bit Rate Values
    public const double MARGINAL_JFP_LANE_BIT_RATE = 1.25;
    public const double MARGINAL_HRP_LANE_BIT_RATE = 2.5;

    //Others
    public const int MARGINAL_EXPONENT_VALUE = -12;

 }
