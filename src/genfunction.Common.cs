using System.Xml.Serialization;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.CompilerServices;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        public genfunction()
        {
        }
    }
}
