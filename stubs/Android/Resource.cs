// Stand-in for Resource.designer.cs, which Android's build generates from Platforms/Android/Resources.
namespace TechLocation;

public partial class Resource
{
    public partial class Drawable
    {
        public const int location = 0x7F080000;
    }
}
