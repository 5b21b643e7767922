/*
 * User administration page with filter fields, a paged user list and a modal for creating or
 * editing a user, all driven by fields on this component. LoadUsers is the only read path to the
 * server. It builds a query from currentPage, itemsPerPage and the two filters, and runs at
 * startup, on page change, after filters are applied and after every save or delete. showModal
 * controls the modal's visibility, and currentUser carries the user being edited. Handlers use
 * this component as their receiver, so the page re-renders after each one completes.
 */
using APIModels.User;
using AsteCrawler.Components.Utenti;
using AsteCrawler.Service;
using CommonComponents;
using GridSystemInfrastructure.Response;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AsteCrawler.Pages
{
    [Route("/user-management")]
    public class UserManagment : ComponentBase
    {

        [Inject] private UserService UserService { get; set; } = default!;

        private List<UserModelResource> Users = new();
        private int totalItems;

        private UserModelResource currentUser = new();
        private int currentPage = 1;  // Initialize current page
        private int itemsPerPage = 10;  // Set the number of items per page

        /// <summary>
        /// Set by the inputs' change events, but results change only once ApplyFilters calls
        /// LoadUsers.
        /// </summary>
        private string filterEmail;
        private string filterUserName;

        private bool showModal = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Gestione Utenti</h3>\r\n\r\n");
            builder.OpenElement(1, "button");
            builder.AddAttribute(2, "class", "btn btn-primary mb-3");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCreateUserModal));
            builder.AddContent(4, "Crea Nuovo Utente");
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n\r\n");

            // Filters
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row mb-3");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-md-4");
            builder.OpenElement(10, "input");
            builder.AddAttribute(11, "type", "text");
            builder.AddAttribute(12, "class", "form-control");
            builder.AddAttribute(13, "placeholder", "Email");
            builder.AddAttribute(14, "value", BindConverter.FormatValue(filterEmail));
            // An onchange binder updates filterEmail when the browser fires change, usually when
            // the field loses focus, not on every keystroke; SetUpdatesAttributeName tells the
            // renderer that this handler updates value.
            builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => filterEmail = value, filterEmail));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n    ");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "col-md-4");
            builder.OpenElement(19, "input");
            builder.AddAttribute(20, "type", "text");
            builder.AddAttribute(21, "class", "form-control");
            builder.AddAttribute(22, "placeholder", "Nome Utente");
            builder.AddAttribute(23, "value", BindConverter.FormatValue(filterUserName));
            builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => filterUserName = value, filterUserName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n    ");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "col-md-4");
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "class", "btn btn-primary");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFilters));
            builder.AddContent(31, "Applica Filtri");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n\r\n");

            // User list
            builder.OpenComponent<ListaUtenti>(33);
            // Edit hands over the whole user object to open the modal, while delete hands over
            // only its id.
            builder.AddComponentParameter(34, "Users", Users);
            builder.AddComponentParameter(35, "OnEditUser", EventCallback.Factory.Create<UserModelResource>(this, ShowEditUserModal));
            builder.AddComponentParameter(36, "OnDeleteUser", EventCallback.Factory.Create<Guid>(this, DeleteUser));
            builder.CloseComponent();
            builder.AddMarkupContent(37, "\r\n\r\n");

            // Pagination
            builder.OpenComponent<Pagination>(38);
            builder.AddComponentParameter(39, "TotalItems", totalItems);
            builder.AddComponentParameter(40, "ItemsPerPage", itemsPerPage);
            // LoadUsers takes no argument, so the page number sent here is dropped and LoadUsers
            // reads currentPage; the query therefore depends on CurrentPageChanged having already
            // updated that field.
            builder.AddComponentParameter(41, "OnPageChanged", EventCallback.Factory.Create<int>(this, LoadUsers));
            builder.AddComponentParameter(42, "CurrentPage", currentPage);
            builder.AddComponentParameter(43, "CurrentPageChanged", EventCallback.Factory.Create<int>(this, (int value) => currentPage = value));
            builder.CloseComponent();
            builder.AddMarkupContent(44, "\r\n\r\n");

            // Create/edit modal
            builder.OpenComponent<UserModal>(45);
            builder.AddComponentParameter(46, "CurrentUser", currentUser);
            // The modal is always in the tree; showModal alone decides whether it is visible and
            // is passed down on each render.
            builder.AddComponentParameter(47, "ShowModal", showModal);
            builder.AddComponentParameter(48, "OnSave", EventCallback.Factory.Create(this, SaveUser));
            builder.AddComponentParameter(49, "OnCancel", EventCallback.Factory.Create(this, CloseModal));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            await LoadUsers();
        }

        /// <summary>
        /// Empty or whitespace filters become null, so no constraint is sent; any other text is
        /// sent as a one-item list. Example: filterUserName of "  " gives UserName null, while
        /// "mario" gives a list holding just "mario".
        /// </summary>
        private async Task LoadUsers()
        {
            // Create a query with the appropriate filters
            var query = new UserModelQuery
            {
                Page = currentPage,
                PageSize = itemsPerPage,
                Email = string.IsNullOrWhiteSpace(filterEmail) ? null : new List<string> { filterEmail },
                UserName = string.IsNullOrWhiteSpace(filterUserName) ? null : new List<string> { filterUserName }
            };

            // Fetch the users from the service
            var response = await UserService.GetUsers(query);

            // Update the list of users and total items count
            if (response != null)
            {
                // A null response skips this block and leaves the previous list and count on
                // screen; a response with null Items gives an empty list.
                Users = response?.Items?.ToList() ?? new List<UserModelResource>();
                totalItems = response.TotalItems;
            }
        }

        // Show modal for creating a new user
        private void ShowCreateUserModal()
        {
            // A fresh object has an empty Guid id, which SaveUser takes as the signal to create
            // rather than update.
            currentUser = new UserModelResource();
            showModal = true;
        }

        // Show modal for editing an existing user
        private void ShowEditUserModal(UserModelResource user)
        {
            currentUser = user;
            showModal = true;
        }

        // Save the user (either create or update)
        private async Task SaveUser()
        {
            // Both create and update overwrite the user name with the email, so the two stay
            // equal.
            currentUser.UserName = currentUser.Email;
            // Guid.Empty marks a new user: ShowCreateUserModal produces it, and any user with a
            // set id goes to UpdateUser instead.
            if (currentUser.Id == Guid.Empty)
            {
                // Create a new user
                await UserService.CreateUser(currentUser);
            }
            else
            {
                // Update an existing user
                await UserService.UpdateUser(currentUser);
            }

            // Reload users after save
            await LoadUsers();
            // Runs only after the save and reload complete; if a service call throws, the modal
            // stays open.
            CloseModal();
        }

        // Delete a user
        private async Task DeleteUser(Guid userId)
        {
            await UserService.DeleteUser(userId);
            // The reload keeps the current page and the applied filters.
            await LoadUsers();  // Reload users after deletion
        }

        // Apply filters and reload the users list
        private async Task ApplyFilters()
        {
            currentPage = 1;  // Reset to page 1 when filters are applied
            await LoadUsers();
        }

        // Close the modal (both create and edit)
        private void CloseModal()
        {
            // Only hides the modal; currentUser stays until the next Show method replaces it.
            showModal = false;
        }
    }
}
