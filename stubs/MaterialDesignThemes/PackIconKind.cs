// Stand-in for MaterialDesignThemes' PackIconKind (the package is not served here): only the icon
// kinds that dorviVo's header uses.
namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Names the icons a <see cref="PackIcon"/> can show.
    /// </summary>
    public enum PackIconKind
    {
        Battery,
        Battery10,
        Battery20,
        Battery30,
        Battery40,
        Battery50,
        Battery60,
        Battery70,
        Battery80,
        Battery90,
        BatteryOutline,
        BatteryUnknown,
        BluetoothOff,
        ConnectionOff
    }
}
