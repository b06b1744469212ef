namespace DorleVan.UI.Android;

public partial class SearchResultsRecyclerAdapter
{
    /// <summary>
    /// Shows the result's page number (empty when it has no page) and its text around the match.
    /// </summary>
    private void BindViewHolder(int position, ViewHolder holder)
    {
        var result = _items[position];
        holder.PageNumberLabel.Text = result.PagePosition >= 0 ? result.PagePosition.ToString() : string.Empty;
        holder.DisplayTextLabel.Text = result.DisplayText;
        holder.SetupColors();
    }
}
