/*
 * Shows history entries fetched from the API service in a paged, searchable Syncfusion grid.
 * OnInitializedAsync loads the list into items, and items is passed to the grid as its DataSource,
 * so the rows appear when the component re-renders after the await. The last grid column has a
 * template that puts a toggle button in each row. That button calls OnToggleClick with its own
 * row's item, and OnToggleClick sets the IsVisible and ShowSpinner flags.
 */
using BlazorBootstrap;
using CyraLia.Shared.DTOs;
using CyraLia.Web.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Grids;
using System.Collections.Generic;

namespace CyraLia.Web.Pages;

[Authorize]
[Route("/historico")]
public class History : ComponentBase
{
   /// <summary>
   /// Starts as an empty list, so the first render, made while the fetch is pending, shows the
   /// empty-record template instead of failing on a null source.
   /// </summary>
   private List<HistoryDTO> items { get; set; } = new List<HistoryDTO>();

    /// <summary>
    /// The "Search" entry turns on the grid's built-in search box in its toolbar.
    /// </summary>
    public List<string> ToolbarItems = new() { "Search" };

    private bool ShowSpinner { get; set; }

    [Inject] private IJuridicoApiService JuridicoApiService { get; set; }

    private bool IsVisible { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "Histórico")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.AddMarkupContent(4, "<div class=\"pagetitle\"><h1>Histórico</h1>\r\n    <nav><ol class=\"breadcrumb\"><li class=\"breadcrumb-item\"><a href=\"/\">Home</a></li>\r\n            <li class=\"breadcrumb-item active\">Histórico</li></ol></nav></div>\r\n\r\n");

        builder.OpenElement(5, "section");
        builder.AddAttribute(6, "class", "section dashboard");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "col-lg-12");

        builder.OpenComponent<SfGrid<HistoryDTO>>(11);
        builder.AddComponentParameter(12, "DataSource", items);
        // Paging splits the rows into pages of PageSize. For example, 12 items at 5 per page give
        // pages of 5, 5 and 2.
        builder.AddComponentParameter(13, "AllowPaging", true);
        builder.AddComponentParameter(14, "Toolbar", ToolbarItems);
        builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<GridEvents<HistoryDTO>>(16);
            grid.CloseComponent();
            grid.AddMarkupContent(17, "\r\n                ");

            grid.OpenComponent<GridTemplates>(18);
            grid.AddAttribute(19, "EmptyRecordTemplate", (RenderFragment<EmptyRecordTemplateContext>)(context => empty =>
                empty.AddMarkupContent(20, "<span>Nenhum item no momento</span>")));
            grid.CloseComponent();
            grid.AddMarkupContent(21, "\r\n                ");

            grid.OpenComponent<GridPageSettings>(22);
            grid.AddComponentParameter(23, "PageSize", 5);
            // PageSizes true adds a selector that lets the user change the page size away from the
            // initial 5.
            grid.AddComponentParameter(24, "PageSizes", true);
            grid.CloseComponent();
            grid.AddMarkupContent(25, "\r\n                ");

            grid.OpenComponent<GridColumns>(26);
            grid.AddAttribute(27, "ChildContent", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridColumn>(28);
                // Field is matched by name to a HistoryDTO property, so renaming that property
                // without changing this string leaves the column empty.
                columns.AddComponentParameter(29, "Field", "Title");
                columns.AddComponentParameter(30, "HeaderText", "Item");
                columns.CloseComponent();
                columns.AddMarkupContent(31, "\r\n                    ");

                columns.OpenComponent<GridColumn>(32);
                columns.AddComponentParameter(33, "Field", "CreatedOn");
                // The format string puts the day first, so a creation date renders as 07/03/2024
                // style text, with no time part.
                columns.AddComponentParameter(34, "Format", "dd/MM/yyyy");
                columns.AddComponentParameter(35, "HeaderText", "Criado em");
                columns.CloseComponent();
                columns.AddMarkupContent(36, "\r\n                    ");

                columns.OpenComponent<GridColumn>(37);
                columns.AddComponentParameter(38, "HeaderText", "Ver");
                columns.AddAttribute(39, "Template", (RenderFragment<object>)(context => cell =>
                {
                    // The grid passes the row as an object. The as cast yields null if the row is
                    // not a HistoryDTO.
                    var item = context as HistoryDTO;
                    cell.OpenComponent<Button>(40);
                    cell.AddComponentParameter(41, "class", "cursor");
                    // The lambda captures the item of its own row, so each button passes that
                    // row's entry rather than the last one rendered.
                    cell.AddComponentParameter(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, args => OnToggleClick(args, item)));
                    cell.AddComponentParameter(43, "IsToggle", "true");
                    cell.AddComponentParameter(44, "IsPrimary", "true");
                    cell.AddAttribute(45, "ChildContent", (RenderFragment)(icon =>
                        icon.AddMarkupContent(46, "<i class=\"ri-eye-line\" style=\"font-size:22px\"></i>")));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs once when the component initializes. While the awaited call is pending, the page
    /// renders with the empty list.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        ShowSpinner = true;
        // Replaces the list reference, and the grid picks up the new DataSource on the render that
        // follows.
        items = await JuridicoApiService.GetHistoryAsync();
        ShowSpinner = false;
    }

    /// <summary>
    /// Nothing here is awaited, so the method runs synchronously. ShowSpinner goes true and back to
    /// false in the same call, and no render ever observes true.
    /// </summary>
    private async Task OnToggleClick(MouseEventArgs args, HistoryDTO item) {
        ShowSpinner = true;
        IsVisible = true;
        ShowSpinner = false;
    }
}
