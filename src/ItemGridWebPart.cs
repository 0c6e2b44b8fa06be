/*
 * Web part that shows items from an Innovator server in a paged, sortable SPGridView with a search
 * box, all inside an UpdatePanel. A grid definition item, named by SharePointGrid and cached in
 * Session, supplies the query AML and the ordered column list. CreateChildControls builds the
 * DataTable columns, the ObjectDataSource and the grid from that definition. Data is fetched on
 * Search, on a page change or in OnPreRender. _buildRequest adds OR search conditions,
 * _populateDataTable runs the query, and _addRow formats each item into a row. The _data_populated
 * flag keeps the table to one fill per request, and failures collected in _exc are shown through
 * RegisterError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;

using Aras.IOM;

namespace Aras.WebParts
{
    public class ItemGridWebPart : AjaxBaseWebpart
    {
        #region Public Const                
        /// <summary>
        /// Server base address, used for login and for the item-opener links; with Db it forms the
        /// Session key of the login, so changing either one opens a new login.
        /// </summary>
        [WebBrowsable(true)]
        [WebDescription("Set Innovator URL here (e.g. http://InnServer/MyInnovator)")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebDisplayName("Innovator URL")]
        public string Url { get { return _url; } set { _url = value; } }

        [WebBrowsable(true)]
        [WebDescription("Set Innovator Database here (e.g. SolutionsDb)")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebDisplayName("Innovator Database")]
        public string Db { get { return _db; } set { _db = value; } }

        /// <summary>
        /// When false, the grid stays empty until Search is used.
        /// </summary>
        [WebBrowsable(true)]
        [WebDescription("Set to 'false' if grid must be filled on 'Search' only")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebDisplayName("Auto Fill the Grid")]
        public bool IsAutoSearch { get { return _auto_search; } set { _auto_search = value; } }

        /// <summary>
        /// A blank name means no grid, data source or search panel is built.
        /// </summary>
        [WebBrowsable(true)]
        [WebDescription("Set name of 'SharePoint Grid' here")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebDisplayName("'SharePoint Grid' Name")]
        public string SharePointGrid { get { return _grid_name; } set { _grid_name = value; } }
        #endregion Public Constants

        #region Private Constants
        private string _url = "http://demo-server.example:88";
        private string _db = "InnovatorSolutions";
        private bool _auto_search = false;
        private string _grid_name = string.Empty;
        #endregion Private Constants

        #region Auxiary Properties
        /// <summary>
        /// Computed once per session for each page path and reused afterwards.
        /// </summary>
        private string SPUrl
        {
            get
            {
                string _SessionPropertyName = "ItemGridWebPart - host URL: " + HttpContext.Current.Request.Url.AbsolutePath;
                string _res = (string)HttpContext.Current.Session[_SessionPropertyName];
                if (_res == null)
                {
                    string _cur_url = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Path);
                    // Kept per page path, so a page under another path gets its own site address.
                    HttpContext.Current.Session[_SessionPropertyName] = _cur_url.Substring(0, _cur_url.LastIndexOf("/"));
                    _res = (string)HttpContext.Current.Session[_SessionPropertyName];
                }
                return _res;
            }
        }

        /// <summary>
        /// Logs in once per session for each Url and Db pair. A failed login throws before anything
        /// is stored, so the next request tries again.
        /// </summary>
        private Innovator InnovatorHandle
        {
            get
            {
                string _SessionPropertyName = string.Format("Aras Innovator: {0} {1}", Url, Db);
                Innovator _res = (Innovator)HttpContext.Current.Session[_SessionPropertyName];
                if (_res == null)
                {
                    HttpContext.Current.Session[_SessionPropertyName] = _doLoginToInnovator();
                    _res = (Innovator)HttpContext.Current.Session[_SessionPropertyName];
                }
                return _res;
            }
        }
        /// <summary>
        /// Returns null for a blank name. The definition is cached per session under the grid name,
        /// so later edits to it are seen only in a new session.
        /// </summary>
        private GridDefinition SPGridDef
        {
            get
            {
                if (SharePointGrid == null || SharePointGrid.Trim().Length == 0)
                    return null;
                string _SessionPropertyName = string.Format("SharePoint Grid Definition: {0}", SharePointGrid);
                GridDefinition _res = (GridDefinition)HttpContext.Current.Session[_SessionPropertyName];
                if (_res == null)
                {
                    HttpContext.Current.Session[_SessionPropertyName] = _loadShareGridDefinition();
                    _res = (GridDefinition)HttpContext.Current.Session[_SessionPropertyName];
                }
                return _res;
            }
        }
        #endregion Auxiary Properties

        #region Auxiary UI Components

        /// <summary>
        /// Gives ObjectDataSource an object with GetTable as its select method. It has no
        /// parameterless constructor, so ds_ObjectCreating must supply the instance.
        /// </summary>
        public class DataTableWrapper
        {
            private DataTable _dt = new DataTable();
            public DataTableWrapper(DataTable dt)
            {
                _dt = dt;
            }
            public DataTable GetTable()
            {
                return _dt;
            }
        }

        /// <summary>
        /// Order matters: the base call creates the error container that RegisterError needs, and
        /// the search control is loaded and wired before the grid parts.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _search = (UserControl)Page.LoadControl(@"~/_CONTROLTEMPLATES/ArasSearchCriteria/SearchCriteria.ascx");
            ImageButton _btnRun = (ImageButton)_search.FindControl("ArasRunQueryBtn");
            _btnRun.Click += new System.Web.UI.ImageClickEventHandler(btnRun_click);

            _criterionTxt = (TextBox)_search.FindControl("ArasFilterTxt");
            // A chained assignment yields the ViewState value itself, not the TextBox getter, so
            // _criterion stays null until a Search has stored one; the check below relies on that.
            _criterion = _criterionTxt.Text = (string)ViewState["SearchCriterion"];
            
            UpdatePanel _UpdatedPanel = new UpdatePanel();
            _UpdatedPanel.ChildrenAsTriggers = true;
            _UpdatedPanel.UpdateMode = UpdatePanelUpdateMode.Conditional;

            _UpdatedPanel.ContentTemplateContainer.Controls.Add(_search);

            // This return comes before the panel is added, so a blank grid name leaves out the
            // search control too.
            if (SharePointGrid == null || SharePointGrid.Trim().Length == 0)
            {
                return;
            }

            // The table columns must exist before rows are added, and the data source is added
            // before the grid so the grid's DataSourceID "myDataSource" can be found. A failed
            // login, definition load or pagesize parse lands in _exc and is shown in OnPreRender.
            try
            {
                _createDataTable();
                _createSourceObject(_UpdatedPanel.ContentTemplateContainer.Controls);
                _createSPGridView(_UpdatedPanel.ContentTemplateContainer.Controls);
                // With auto search off and no Search run yet, the flag is set now so OnPreRender
                // skips the load and data arrives only on Search; after it, a sort refills the table.
                if (!IsAutoSearch && _criterion == null)
                    _data_populated = true;//do not touch Innovator on Page_Load if IsAutoSearch == false
            }
            catch (Exception ex)
            {
                _exc = ex;
            }
            // The panel is added even after a failure, so the search box and the error summary
            // still appear.
            this.Controls.Add(_UpdatedPanel);
        }

        /// <summary>
        /// The criterion is kept in ViewState so later page and sort postbacks rebuild the same
        /// query. Setting the flag stops OnPreRender from filling again, which would add a second
        /// copy of every row because _addRow appends.
        /// </summary>
        protected void btnRun_click(Object s, ImageClickEventArgs e)
        {
            ViewState["SearchCriterion"] = _criterion = _criterionTxt.Text;
            _populateDataTable();
            _grid.DataBind();
            _data_populated = true;
        }

        private string _criterion;

        /// <summary>
        /// sourceDataTable is null when the grid name is blank or when building the table failed,
        /// and then no data is fetched.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (sourceDataTable != null)
            {
                //Innovator data is retrieved on 'OnPreRender', not on 'Page_Load'
                //to avoid collisions with Windows Integrated Login
                try
                {
                    if (!_data_populated)//only at first time, when Web Part is loaded
                    {
                        _populateDataTable();
                        _grid.DataBind();
                    }
                }
                catch (Exception ex)
                {
                    _exc = ex;
                }
            }

            // Every stored exception is reported once as a validator message and then cleared.
            if (_exc != null)
            {
                RegisterError(_exc.Message);
                _exc = null;
            }

            base.OnPreRender(e);
        }

        private UserControl _search;
        private SPGridView _grid;
        private TextBox _criterionTxt;

        /// <summary>
        /// Rebuilt empty in each CreateChildControls, so rows exist only in the request that fills
        /// them.
        /// </summary>
        private DataTable sourceDataTable;
        private DataTableWrapper myDataTable;

        private bool _data_populated = false;//means - DataTable is filled by Innovator data, and DataBind is called

        private Exception _exc = null; //to handle critical situations
        #endregion Auxiary UI Components

        #region Auxiary Methods
        /// <summary>
        /// Example: an item_link column with property "owned_by" adds "__Item_Href_owned_by__"
        /// followed by "owned_by"; every table also starts with "__Innovator_URL__", which holds
        /// the row's own link.
        /// </summary>
        private void _createDataTable()
        {
            sourceDataTable = new DataTable();
            sourceDataTable.Columns.Add("__Innovator_URL__");
            int _cols_count = SPGridDef.Columns.Count;
            for (int _col_i = 0; _col_i < _cols_count; _col_i++)
            {
                string _col_type = SPGridDef.Columns.Values[_col_i].getProperty("column_type");
                string _col_name = SPGridDef.Columns.Values[_col_i].getProperty("property");

                if (_col_type == "item_link")
                {
                    sourceDataTable.Columns.Add(string.Format("__Item_Href_{0}__", _col_name));
                }
                sourceDataTable.Columns.Add(_col_name);
            }//for (int _col_i = 0; _col_i < _cols_count; _col_i++)
        }

        /// <summary>
        /// TypeName is assembly-qualified so ObjectDataSource can resolve the nested wrapper type;
        /// ObjectCreating then hands it the wrapper around the current table.
        /// </summary>
        private void _createSourceObject(ControlCollection cc)
        {
            myDataTable = new DataTableWrapper(sourceDataTable);
            Type myDataTableObjectType = myDataTable.GetType();

            ObjectDataSource myDataSource = new ObjectDataSource();
            myDataSource.ID = "myDataSource";
            myDataSource.TypeName = myDataTableObjectType.AssemblyQualifiedName;
            myDataSource.SelectMethod = "GetTable";
            myDataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(ds_ObjectCreating);

            cc.Add(myDataSource);
        }

        /// <summary>
        /// The table is still empty when this runs, so it is filled before binding to the new page,
        /// and the flag then stops a second fill.
        /// </summary>
        private void oGrid_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            _grid.PageIndex = e.NewPageIndex;
            _populateDataTable();
            _grid.DataBind();
            _data_populated = true;
        }

        /// <summary>
        /// Columns follow the definition's sort order, and the pager is added after the grid and
        /// bound to it through the grid's ID.
        /// </summary>
        private void _createSPGridView(ControlCollection cc)
        {
            _grid = new SPGridView();
            _grid.AutoGenerateColumns = false;
            _grid.AllowSorting = true;

            // The query AML is parsed here only to read its pagesize attribute.
            Item uiQuery = InnovatorHandle.newItem();
            uiQuery.loadAML(SPGridDef.Query);

            _grid.AllowPaging = true;
            // A missing attribute gives 20 rows per page and "50" gives 50. A non-numeric value
            // throws, and CreateChildControls stores the exception.
            _grid.PageSize = (uiQuery.getAttribute("pagesize") == null) ? 20 : Int32.Parse(uiQuery.getAttribute("pagesize"));
            _grid.PageIndexChanging += new GridViewPageEventHandler(oGrid_PageIndexChanging);

            _grid.AlternatingRowStyle.BackColor = Color.AliceBlue;
            _grid.ID = "ArasItemGrid";
            _grid.DataSourceID = "myDataSource";

            cc.Add(_grid);

            int _cols_count = SPGridDef.Columns.Count;
            for (int _col_i = 0; _col_i < _cols_count; _col_i++)
            {
                string _col_name = SPGridDef.Columns.Values[_col_i].getProperty("property");
                string _col_type = SPGridDef.Columns.Values[_col_i].getProperty("column_type");
                string _col_aling = SPGridDef.Columns.Values[_col_i].getProperty("align");
                string _col_label = SPGridDef.Columns.Values[_col_i].getProperty("label");

                // A blank alignment becomes "left"; the match is case-insensitive, and any value
                // other than center or right also ends up left.
                _col_aling = (_col_aling != null && _col_aling.Trim().Length != 0) ? _col_aling.Trim().ToLower() : "left";
                HorizontalAlign _col_align_hor = HorizontalAlign.Left;
                if (_col_aling == "center") _col_align_hor = HorizontalAlign.Center;
                else if (_col_aling == "right") _col_align_hor = HorizontalAlign.Right;

                DataControlField cf;//create one instance of a column
                // The first column, with the lowest sort_order, links to the row's own item
                // through "__Innovator_URL__" even when it is an item_link; other item_link
                // columns use their own href column. All links open in the same named window.
                if (_col_i == 0 || _col_type == "item_link")
                {
                    cf = new HyperLinkField();
                    ((HyperLinkField)cf).DataTextField = _col_name;
                    if (_col_i == 0)
                        ((HyperLinkField)cf).DataNavigateUrlFields = new string[] { @"__Innovator_URL__" };
                    else
                        ((HyperLinkField)cf).DataNavigateUrlFields = new string[] { string.Format("__Item_Href_{0}__", _col_name) };
                    ((HyperLinkField)cf).Target = "aras_item_opener";
                }
                else
                {
                    cf = new SPBoundField();
                    ((SPBoundField)cf).DataField = _col_name;
                }

                // The sort expression is the DataTable column name, so sorting uses the displayed
                // text: keyed_name, Yes/No or the formatted date.
                cf.SortExpression = _col_name;

                cf.HeaderText = _col_label;
                cf.HeaderStyle.Font.Bold = true;
                cf.HeaderStyle.BorderColor = Color.LightGray;
                cf.HeaderStyle.BorderWidth = 1;
                cf.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                cf.ItemStyle.HorizontalAlign = _col_align_hor;
                cf.ItemStyle.BorderColor = Color.LightGray;
                cf.ItemStyle.BorderWidth = 1;

                _grid.Columns.Add(cf);
            }//for (int _col_i = 0; _col_i < _cols_count; _col_i++)

            // The pager finds its grid by ID.
            CustomPager _pager = new CustomPager();
            _pager.GridViewId = _grid.ID;
            cc.Add(_pager);
        }

        /// <summary>
        /// Called whenever the data source needs its object; wrapping the current sourceDataTable
        /// makes the select return the rows filled in this request.
        /// </summary>
        void ds_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            myDataTable = new DataTableWrapper(sourceDataTable);
            e.ObjectInstance = myDataTable;
        }

        /// <summary>
        /// Returns a connected Innovator handle, or throws with the server's error text so that
        /// InnovatorHandle stores nothing.
        /// </summary>
        private Innovator _doLoginToInnovator()
        {
            HttpServerConnection _con = IomFactory.CreateWinAuthHttpServerConnection(Url, Db);

            Item _resItem = _con.Login();
            if (!(_resItem.isError()))
                return IomFactory.CreateInnovator(_con);
            else
                throw new Exception(string.Format("Failed login to Innovator. Original error: {0}", _resItem.getErrorString()));
        }

        /// <summary>
        /// levels='1' with configPath brings the grid's column items back in the same response as
        /// relationships. Escape keeps quotes and ampersands in the name from breaking the AML.
        /// </summary>
        private GridDefinition _loadShareGridDefinition()
        {
            if (SharePointGrid == null || SharePointGrid.Trim().Length == 0)
                return null;

            if (InnovatorHandle == null)
                throw new System.ArgumentException("Not logged into Innovator");
            Item _uiQuery = InnovatorHandle.newItem();

            string _aml = string.Format("<Item type='SharePoint Grid' action='get' levels='1' configPath='SharePoint Grid Column'><name>{0}</name></Item>",
                System.Security.SecurityElement.Escape(SharePointGrid));

            _uiQuery.loadAML(_aml);
            Item resItem = _uiQuery.apply();

            if (resItem.isError())
            {
                throw new Exception(string.Format("Failed to get definition of the 'SharePoint Grid' with name '{0}' : {1}",
                    SharePointGrid,
                    resItem.getErrorString()));
            }

            return new GridDefinition(resItem);
        }

        /// <summary>
        /// Columns are keyed by their integer sort_order, and SortedList keeps them ascending.
        /// Orders 30, 10, 20 come back as Values[0] = 10, Values[1] = 20, Values[2] = 30, whatever
        /// the relationship order. A repeated sort_order makes Add throw, and a missing or
        /// non-numeric one makes Int32.Parse throw.
        /// </summary>
        public class GridDefinition
        {
            private Item _gdef;
            private SortedList<int, Item> _columns;

            public GridDefinition(Item gd)
            {
                _gdef = gd;
                Item _cols_list = _gdef.getRelationships("SharePoint Grid Column");
                _columns = new SortedList<int, Item>();
                for (int _col_i = 0, _cols_c = _cols_list.getItemCount(); _col_i < _cols_c; _col_i++)
                {
                    Item _col_item = _cols_list.getItemByIndex(_col_i);
                    _columns.Add(Int32.Parse(_col_item.getProperty("sort_order")), _col_item);
                }
            }
            public string Query { get { return _gdef.getProperty("query"); } }
            public SortedList<int, Item> Columns { get { return _columns; } }
        }

        /// <summary>
        /// A blank query adds no rows. Rows are appended to whatever the table already holds.
        /// </summary>
        private void _populateDataTable()
        {
            string query_aml = SPGridDef.Query;
            if (query_aml == null || query_aml.Trim().Length == 0)
                return;
 
            Item uiQuery = _buildRequest(query_aml);
            //do respond to Innovator
            Item resItem = uiQuery.apply();
            //testing is resItem is empty
            if (resItem.isError())
            {
                if (resItem.getErrorCode() == "0")
                    return;//empty response
                // Any other error code becomes an exception carrying the server's error text.
                throw new Exception(string.Format("ERROR: failed to query Innovator - {0}", resItem.getErrorString()));
            }

            int _items_to_add = resItem.getItemCount();
            for (int item_i=0; item_i < _items_to_add; item_i++)
            {
                Item _uitem = resItem.getItemByIndex(item_i);
                _addRow(_uitem);
            }
        }

        /// <summary>
        /// Builds one row per item, filling each definition column by its column_type and then the
        /// row's own link.
        /// </summary>
        private void _addRow(Item uitem)
        {
            DataRow m_Row = sourceDataTable.NewRow();


            for (int _col_i = 0; _col_i < SPGridDef.Columns.Count; _col_i++)
            {
                string _col_name = SPGridDef.Columns.Values[_col_i].getProperty("property");
                string _col_type = SPGridDef.Columns.Values[_col_i].getProperty("column_type");
                string _col_data_src = SPGridDef.Columns.Values[_col_i].getProperty("data_source");

                String _col_value = (uitem == null) ? "" : uitem.getProperty(_col_name);
                switch (_col_type)
                {
                    case "item_link":
                        // Each item_link cell gets a link to the item opener page: StartItem
                        // combines the column's data_source type with the property value, and
                        // fromsite is SPUrl. EscapeUriString escapes characters such as spaces but
                        // leaves ?, & and : in place, so the query string keeps its shape.
                        m_Row[string.Format("__Item_Href_{0}__", _col_name)] = Uri.EscapeUriString(string.Format("{0}/Client/item_opener.htm?StartItem={1}:{2}&fromsite={3}",
                                                                                                       Url,
                                                                                                       _col_data_src,
                                                                                                       _col_value,
                                                                                                       SPUrl
                                                                                                      ));
                        // The cell shows the referenced item's keyed_name attribute, or an empty
                        // string when the property is blank.
                        m_Row[_col_name] = (_col_value != null && _col_value.Trim().Length != 0) ? uitem.getPropertyAttribute(_col_name, "keyed_name") : "";
                        break;
                    case "item":
                        m_Row[_col_name] = (_col_value != null && _col_value.Trim().Length != 0) ? uitem.getPropertyAttribute(_col_name, "keyed_name") : "";
                        break;
                    case "boolean":
                        // Examples: "1" gives Yes; "0", blank or missing gives No.
                        m_Row[_col_name] = (_col_value != null && _col_value.Trim().Length != 0 && !_col_value.Trim().Equals("0")) ? "Yes" : "No";
                        break;
                    case "date":
                        // Shown as a short date in the server's current culture; a value
                        // DateTime.Parse cannot read throws.
                        m_Row[_col_name] = (_col_value != null && _col_value.Trim().Length != 0) ? DateTime.Parse(_col_value).ToShortDateString() : "";
                        break;
                    default:
                        m_Row[_col_name] = _col_value;
                        break;
                }//switch (_col_type)
            }//for (int _col_i = 0; _col_i < _cols_count; _col_i++)

            string _uiItemID = (uitem == null) ? "" : uitem.getID();
            string _uiItemType = (uitem == null) ? "" : uitem.getType();

            // The row link uses the item's own type and ID.
            m_Row["__Innovator_URL__"] = Uri.EscapeUriString(string.Format("{0}/Client/item_opener.htm?StartItem={1}:{2}&fromsite={3}",
                                                             Url,
                                                             _uiItemType,
                                                             _uiItemID,
                                                             SPUrl
                                                            ));

            sourceDataTable.Rows.Add(m_Row);
        }
        #endregion Auxiary Methods

        #region Build Query Method
        /// <summary>
        /// If the AML fails to load, the error is wrapped with the query text in its message and
        /// keeps the original as the inner exception.
        /// </summary>
        private Item _buildRequest(string query_aml)
        {
            Item query = InnovatorHandle.newItem();
            try
            {
                query.loadAML(query_aml);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("ERROR: failed to load query AML of the 'SharePoint Grid' definition:\n\n{0}\n", query_aml), ex);
            }

            //Grid-definition holds "pagesize"  and "page" - parameters that must be removed from the query
            query.removeAttribute("pagesize");
            query.removeAttribute("page");

            // Blank or whitespace-only criteria leave the query unchanged.
            if (_criterion != null && _criterion.Trim().Length > 0)//apply search criterion
            {
                string criterion = _criterion.Trim();
                // All column conditions go under one OR block, so an item matches when any one
                // column matches.
                Item _search_cond = query.newOR();
                for (int _col_i = 0; _col_i < SPGridDef.Columns.Count; _col_i++)
                {
                    string _col_name = SPGridDef.Columns.Values[_col_i].getProperty("property");
                    string _col_type = SPGridDef.Columns.Values[_col_i].getProperty("column_type");
                    string _col_data_src = SPGridDef.Columns.Values[_col_i].getProperty("data_source");


                    // Reference columns match through a sub-query on the column's data_source
                    // type. For "abc" the condition is keyed_name like "%abc%".
                    if ((_col_type == "item" || _col_type == "item_link"))
                    {
                        Item _list_query = InnovatorHandle.newItem();
                        _list_query.loadAML(string.Format("<Item type='{0}' action='get'><keyed_name condition='like'>%{1}%</keyed_name></Item>",
                                                           _col_data_src,
                                                           System.Security.SecurityElement.Escape(criterion)));
                        _search_cond.setPropertyItem(_col_name, _list_query);
                    }
                    else
                        if (_col_type == "boolean")
                        {
                            // Boolean columns take part only for "yes" (1) or "no" (0), in any
                            // case; any other text adds no condition for that column.
                            if (criterion.ToLower() == "no")
                                _search_cond.setProperty(_col_name, "0");
                            else
                                if (criterion.ToLower() == "yes")
                                    _search_cond.setProperty(_col_name, "1");
                        }
                        else
                        {
                            // Other columns match when the criterion appears anywhere in the
                            // value: "abc" gives like "%abc%".
                            _search_cond.setPropertyCondition(_col_name, "like");
                            _search_cond.setProperty(_col_name, string.Format("%{0}%", criterion));
                        }
                }//for (int _col_i = 0; _col_i < _cols_count; _col_i++)
            }//if (criterion != null && criterion.Trim().Length > 0)//apply search criterion

            return query;
        }
        #endregion Build Query Method
    }
}
