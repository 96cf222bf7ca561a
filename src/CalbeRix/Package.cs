namespace CalbeRix { public static class Package {
 public const string Version="1.10.2.11";
 /// <summary>
 /// Expected launcher checksum, 64 hex characters; WebViewHash uses the same form.
 /// </summary>
 public const string LauncherHash="db59fdccf808d3c79d7372c11fae3a85a3aaaa081dabb2c57311c3479ad88a15";
 public const string WebViewHash="cf2f2445fef0c5c14e372045f84998771eeb8bb01d59be4afd00692fa160082e";public const long LauncherSize=29536256L; } }
