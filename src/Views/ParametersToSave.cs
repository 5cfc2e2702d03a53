/*
 * Plain data holder with settable properties: a list of integer pairs, a flag, a device id, two
 * collection names and a culture string.
 */
using System;
using System.Collections.Generic;

namespace alraBex.Views
{
    public class ParametersToSave
    {
        /// <summary>
        /// Starts null because nothing creates the list, so callers must assign one before adding
        /// pairs.
        /// </summary>
        public List<Tuple<int, int>> ParamValues { get; set; }
        public Boolean createNew { get; set; }
        public string deviceId { get; set; }
        public string parameterCollectionName { get; set; }
        public string parameterCollectionNameModified { get; set; }
        public string culture { get; set; }
    }
}
