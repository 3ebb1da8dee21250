// Stand-in for the parts of Syncfusion's grid (Syncfusion.Blazor.Grids, a paid licence) that the
// pages use. Each part hands its settings to the grid that encloses it.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Grids
{
    public class EmptyRecordTemplateContext
    {
    }

    /// <summary>
    /// What every grid holds whatever its row type, so that the parts below can reach it.
    /// </summary>
    public abstract class GridBase : ComponentBase
    {
        internal List<GridColumn> Columns { get; } = [];
        internal RenderFragment<EmptyRecordTemplateContext> EmptyRecordTemplate { get; set; }
        internal int PageSize { get; set; } = 12;
        internal bool PageSizes { get; set; }

        internal void Refresh() => StateHasChanged();
    }

    /// <summary>
    /// Base of the parts: each tells the grid once, after its first parameters, to render again.
    /// </summary>
    public abstract class GridPart : ComponentBase
    {
        private bool told;

        [CascadingParameter] internal GridBase Grid { get; set; }

        protected abstract void Apply();

        protected override void OnParametersSet()
        {
            Apply();
            if (!told)
            {
                told = true;
                Grid.Refresh();
            }
        }
    }

    public class GridEvents<TValue> : ComponentBase
    {
    }

    public class GridTemplates : GridPart
    {
        [Parameter] public RenderFragment<EmptyRecordTemplateContext> EmptyRecordTemplate { get; set; }

        protected override void Apply() => Grid.EmptyRecordTemplate = EmptyRecordTemplate;
    }

    public class GridPageSettings : GridPart
    {
        [Parameter] public int PageSize { get; set; } = 12;

        [Parameter] public bool PageSizes { get; set; }

        protected override void Apply()
        {
            Grid.PageSize = PageSize;
            Grid.PageSizes = PageSizes;
        }
    }

    public class GridColumns : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }

    public class GridColumn : GridPart
    {
        [Parameter] public string Field { get; set; }

        [Parameter] public string HeaderText { get; set; }

        [Parameter] public string Format { get; set; }

        [Parameter] public RenderFragment<object> Template { get; set; }

        protected override void Apply()
        {
            if (!Grid.Columns.Contains(this))
                Grid.Columns.Add(this);
        }
    }
}
