// Stand-in for the Android framework's own resource ids (Android.Resource): only those the app uses.
namespace Android
{
    /// <summary>
    /// Holds a few framework resource ids as constants; unlike Android's public ones, Id.Home and
    /// Id.List are internal.
    /// </summary>
    public static class Resource
    {
        public static class Animation
        {
            public const int FadeIn = 17432576;
            public const int SlideInLeft = 17432578;
            public const int SlideOutRight = 17432579;
        }

        public static class Attribute
        {
            public const int ActionBarSize = 16843499;
            public const int AlertDialogIcon = 16843605;
        }

        public static class Drawable
        {
            public const int IcDialogAlert = 17301543;
        }

        public static class Id
        {
            internal const int Home = 16908332;
            internal const int List = 16908298;
        }
    }
}
