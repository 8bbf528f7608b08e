using System.Linq;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Convert;

namespace Telvoro.TubeBox.UI.Helper
{
    public static class TubeBoxHelper
    {
        /// <summary>
        /// Finds the available format written as "DisplayName;TargetType", for example
        /// "Audio (Mp3);Audio"; null when none has that name and target.
        /// </summary>
        public static ConvertFormat GetConvertFormatByString(string format)
        {
            return ConvertFormatProvider.GetAvailiableFormats()
                .FirstOrDefault(c => string.Format("{0};{1}", c.DisplayName, c.TargetType) == format);
        }
    }
}
