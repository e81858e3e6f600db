/// <summary>
/// Minimum stats per manufacturer and class: the empty end of the garage stat bars. Set from title data.
/// </summary>
public static class BaseManufacturersBikeStats
{
    /// <summary>
    /// DataManager.parseBaseManufacturersBikeStats sets these by reflection, using each title-data
    /// key as the field name. A field must stay public static and keep its exact name, or its value
    /// is skipped without any message.
    /// </summary>
    public static float spd_min_250_honda, acc_min_250_honda, grp_min_250_honda;
    public static float spd_min_250_husqvarna, acc_min_250_husqvarna, grp_min_250_husqvarna;
    public static float spd_min_250_kawasaki, acc_min_250_kawasaki, grp_min_250_kawasaki;
    public static float spd_min_250_ktm, acc_min_250_ktm, grp_min_250_ktm;
    public static float spd_min_250_suzuki, acc_min_250_suzuki, grp_min_250_suzuki;
    public static float spd_min_250_yamaha, acc_min_250_yamaha, grp_min_250_yamaha;
    public static float spd_min_450_honda, acc_min_450_honda, grp_min_450_honda;
    public static float spd_min_450_husqvarna, acc_min_450_husqvarna, grp_min_450_husqvarna;
    public static float spd_min_450_kawasaki, acc_min_450_kawasaki, grp_min_450_kawasaki;
    public static float spd_min_450_ktm, acc_min_450_ktm, grp_min_450_ktm;
    public static float spd_min_450_suzuki, acc_min_450_suzuki, grp_min_450_suzuki;
    public static float spd_min_450_yamaha, acc_min_450_yamaha, grp_min_450_yamaha;
}
