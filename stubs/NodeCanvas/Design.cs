// Stand-in for ParadoxNotion.Design (NodeCanvas editor attributes): only the ones the game's tasks carry.
using System;

namespace ParadoxNotion.Design
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CategoryAttribute : Attribute
    {
        public readonly string category;

        public CategoryAttribute(string category)
        {
            this.category = category;
        }
    }
}
