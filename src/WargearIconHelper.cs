public static class WargearIconHelper
{
}
