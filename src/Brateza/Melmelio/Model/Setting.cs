/*
 * Serializable wrapper that holds a single QualityLevel value.
 */
using System;
using Brateza.Melmelio.Enum;

namespace Brateza.Melmelio.Model
{
    [Serializable]
    public class Setting
    {
        public QualityLevel QualityLevel { get; set; }

    }
}
