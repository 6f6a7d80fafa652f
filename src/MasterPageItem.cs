/*
 * Holds a title, a target type and an argument array, with no behavior of its own.
 */
using System;

namespace RalraVan.Cobranzas
{
    class MasterPageItem
    {
        public string Title { get; set; }
        public Type TargetType { get; set; }
        public object[] Args { get; set; }
    }
}
