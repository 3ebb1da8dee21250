// Stand-in for Syncfusion's SfGrid (Syncfusion.Blazor.Grids, a paid licence): a table with a row
// for each item of DataSource, a column for each GridColumn, the "Search" toolbar item as a box
// that filters the rows by their shown text, and paging by the GridPageSettings.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Grids
{
    public class SfGrid<TValue> : GridBase
    {
        private static readonly int[] ChoosablePageSizes = [5, 10, 12, 20, 50];

        private string search = "";
        private int page;
        private int? chosenPageSize;

        [Parameter] public IEnumerable<TValue> DataSource { get; set; }

        [Parameter] public bool AllowPaging { get; set; }

        [Parameter] public List<string> Toolbar { get; set; }

        [Parameter] public RenderFragment ChildContent { get; set; }

        private int CurrentPageSize => chosenPageSize ?? PageSize;

        private string Text(GridColumn column, TValue item)
        {
            if (column.Field == null)
                return "";
            // Field is read as a single property name by reflection, so a dotted path gives an
            // empty cell here, unlike Syncfusion's grid, which reads complex fields such as
            // "Name.First".
            var value = typeof(TValue).GetProperty(column.Field)?.GetValue(item);
            if (column.Format != null && value is IFormattable formattable)
                return formattable.ToString(column.Format, CultureInfo.CurrentCulture);
            return value?.ToString() ?? "";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<GridBase>>(0);
            builder.AddComponentParameter(1, "Value", this);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", ChildContent);
            builder.CloseComponent();

            var rows = (DataSource ?? [])
                .Where(item => search.Length == 0
                    || Columns.Any(column => Text(column, item).Contains(search, StringComparison.CurrentCultureIgnoreCase)))
                .ToList();
            var pageCount = AllowPaging ? Math.Max(1, (rows.Count + CurrentPageSize - 1) / CurrentPageSize) : 1;
            page = Math.Min(page, pageCount - 1);
            var shown = AllowPaging ? rows.Skip(page * CurrentPageSize).Take(CurrentPageSize) : rows;

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "e-grid");

            // Only the "Search" item is turned into a box here and any other toolbar item is
            // ignored, while Syncfusion's grid also renders built-in items such as Add, Edit and
            // Delete.
            if (Toolbar?.Contains("Search") == true)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "e-toolbar");
                builder.OpenElement(8, "input");
                builder.AddAttribute(9, "type", "search");
                builder.AddAttribute(10, "placeholder", "Pesquisar");
                builder.AddAttribute(11, "value", search);
                builder.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    search = e.Value?.ToString() ?? "";
                    page = 0;
                }));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(13, "table");
            builder.OpenElement(14, "thead");
            builder.OpenElement(15, "tr");
            foreach (var column in Columns)
            {
                builder.OpenElement(16, "th");
                builder.AddContent(17, column.HeaderText);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "tbody");
            foreach (var item in shown)
            {
                builder.OpenElement(19, "tr");
                foreach (var column in Columns)
                {
                    builder.OpenElement(20, "td");
                    if (column.Template != null)
                        builder.AddContent(21, column.Template(item));
                    else
                        builder.AddContent(22, Text(column, item));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            if (rows.Count == 0)
            {
                builder.OpenElement(23, "tr");
                builder.OpenElement(24, "td");
                builder.AddAttribute(25, "colspan", Math.Max(1, Columns.Count));
                builder.AddContent(26, EmptyRecordTemplate?.Invoke(new EmptyRecordTemplateContext()));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            if (AllowPaging)
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "e-pager");
                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "type", "button");
                builder.AddAttribute(31, "disabled", page == 0);
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => page--));
                builder.AddContent(33, "Anterior");
                builder.CloseElement();
                builder.OpenElement(34, "span");
                builder.AddContent(35, $" Página {page + 1} de {pageCount} ");
                builder.CloseElement();
                builder.OpenElement(36, "button");
                builder.AddAttribute(37, "type", "button");
                builder.AddAttribute(38, "disabled", page >= pageCount - 1);
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => page++));
                builder.AddContent(40, "Próxima");
                builder.CloseElement();
                if (PageSizes)
                {
                    builder.OpenElement(41, "select");
                    builder.AddAttribute(42, "aria-label", "Itens por página");
                    builder.AddAttribute(43, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                    {
                        chosenPageSize = int.Parse(e.Value.ToString(), CultureInfo.InvariantCulture);
                        page = 0;
                    }));
                    foreach (var size in ChoosablePageSizes.Append(PageSize).Distinct().Order())
                    {
                        builder.OpenElement(44, "option");
                        builder.AddAttribute(45, "value", size);
                        builder.AddAttribute(46, "selected", size == CurrentPageSize);
                        builder.AddContent(47, size);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
