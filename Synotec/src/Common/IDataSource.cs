/*
 * Contract for a row-based data source. It carries identity and last-updated fields, loaded column
 * indexes, header configs, selectable choices and sort order. It also gives per-row display text
 * and the interaction a row triggers.
 */
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;
using System;
using System.Collections.Generic;

namespace Synotec.Common
{
    public interface IDataSource
    {
        Guid Id { get; set; }
        string Name { get; set; }
        string ExternalId { get; set; }
        DateTime LastUpdated { get; set; }
        List<int> LoadedColumnIndexes { get; set; }
        List<SelectChoice> Choices { get; }
        /// <summary>
        /// Headers are read and replaced as whole lists through this get/set method pair.
        /// </summary>
        List<HeaderConfig> GetHeaderConfigs();
        void SetHeaderConfigs(List<HeaderConfig> headers);
        string GetTextForDisplayAt(RowData item, RowDisplayPosition displayAt);
        List<SelectChoice> FilterChoices(List<RowFormula> filters, List<string> alwaysShowValues, int valueColumn, HashSet<string> previousAnswersToFilter);
        string GetDateFormat();
        List<RowSortOrder> SortOrder { get; }
        /// <summary>
        /// Interaction, InteractTarget and InteractColumn are settable as a group;
        /// GetInteractionForRow resolves an interaction for one RowData item.
        /// </summary>
        InteractionType Interaction { get; set; }
        string InteractTarget { get; set; }
        int InteractColumn { get; set; }
        ScreenDesignInteraction GetInteractionForRow(RowData item);
    }
}
