/*
 * Keeps the app's local SQLite data behind one async connection taken from the platform's
 * IDataStore. The data covers users, points of sale, visits, inventory of spaces, products,
 * promotions and marketing materials, photos, surveys, orders, planograms, contacts, data-feed
 * catalogues and external promotions. Most groups pair a list save that loops over a single save,
 * and that single save either looks for an existing row first or tries UpdateAsync and falls back
 * to InsertAsync; several of them keep the stored row when it carries a later update date.
 * Inventory rows hang off an InventorySpaceVisit link between a space and a visit, and QuitVisit
 * and DeleteVisit walk the dependent tables of a visit, deleting children before resetting or
 * removing the visit itself. createTables has to run before other calls so the tables exist, and
 * the Sync region gathers rows still waiting to be uploaded.
 */
namespace TelviNix.Manager
{
    using System;
    using TelviNix.Model;
    using SQLite;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using System.Linq;
    using System.Text;
    using Xamarin.Forms;

    /// <summary>
    /// Only the InsertAllAsync calls run in a transaction. Multi-step saves and cascaded deletes
    /// here each run as separate awaited statements, so a failure part way keeps the steps that
    /// already completed.
    /// </summary>
    public class Database
    {
        /// <summary>
        /// The connection every method uses. It is set once in the constructor and never replaced,
        /// so all reads and writes of an instance go through it.
        /// </summary>
        SQLiteAsyncConnection database;

        /// <summary>
        /// Resolves IDataStore through Xamarin.Forms DependencyService, so a platform
        /// implementation must be registered before the first Database is built. The constructor
        /// only obtains the connection and creates no tables; that is left to createTables.
        /// </summary>
        public Database()
        {
            this.database = DependencyService.Get<IDataStore>().GetAsyncConnection();
        }

        /// <summary>
        /// Creates the database tables.
        /// </summary>
        /// <returns>The tables.</returns>
        public async Task createTables()
        {
            // CreateTableAsync creates a table when it is missing and, for an existing table, adds
            // columns the model class has gained, so running this at each start leaves stored rows
            // in place. Tables are created one after another: if one call throws, the rest of the
            // list is not attempted and the caller still sees a completed task.
            try
            {
                await this.database.CreateTableAsync<AspNetUser>();
                await this.database.CreateTableAsync<Brand>();
                await this.database.CreateTableAsync<SettingConstant>();
                await this.database.CreateTableAsync<Country>();
                await this.database.CreateTableAsync<Culture>();
                await this.database.CreateTableAsync<InventoryMktgMaterial>();
                await this.database.CreateTableAsync<InventoryMktgMaterialCategory>();
                await this.database.CreateTableAsync<InventoryMktgMaterialsCategories>();
                await this.database.CreateTableAsync<InventoryProduct>();
                await this.database.CreateTableAsync<InventoryPromotion>();
                await this.database.CreateTableAsync<InventorySpace>();
                await this.database.CreateTableAsync<InventorySpaceVisit>();
                await this.database.CreateTableAsync<LastUpdates>();
                await this.database.CreateTableAsync<PointOfSale>();
                await this.database.CreateTableAsync<DataFeedProduct>();
                await this.database.CreateTableAsync<DataFeedProductCompetitors>();
                await this.database.CreateTableAsync<Visit>();
                await this.database.CreateTableAsync<VisitNote>();
                await this.database.CreateTableAsync<VisitRating>();
                await this.database.CreateTableAsync<Photo>();
                await this.database.CreateTableAsync<SurveyAnswer>();
                await this.database.CreateTableAsync<SurveyHeader>();
                await this.database.CreateTableAsync<SurveyInputType>();
                await this.database.CreateTableAsync<SurveyOptionChoice>();
                await this.database.CreateTableAsync<SurveyOptionGroup>();
                await this.database.CreateTableAsync<SurveyQuestion>();
                await this.database.CreateTableAsync<SurveyQuestionOption>();
                await this.database.CreateTableAsync<SurveySchedule>();
                await this.database.CreateTableAsync<SurveySection>();
                await this.database.CreateTableAsync<Order>();
                await this.database.CreateTableAsync<OrderFulfillmentType>();
                await this.database.CreateTableAsync<Planogram>();
                await this.database.CreateTableAsync<PlanogramUpdate>();
                await this.database.CreateTableAsync<InventorySpaceUpdate>();
                await this.database.CreateTableAsync<InventorySpaceType>();
                await this.database.CreateTableAsync<PromotionType>();
                await this.database.CreateTableAsync<Contact>();
                await this.database.CreateTableAsync<Stock>();
                await this.database.CreateTableAsync<SellOut>();
                await this.database.CreateTableAsync<ExternalPromotion>();
                await this.database.CreateTableAsync<ExternalPromotionProduct>();
                await this.database.CreateTableAsync<ExternalPromotionOrder>();
                await this.database.CreateTableAsync<ExternalPromotionEvaluation>();
                await this.database.CreateTableAsync<InventoryProductLastVisit>();
            }
            catch (Exception)
            {
                //Everywhere Exceptions are caught as Debug or Error. In this case no log is generated if an error arrives.
            }
        }

        /// <summary>
        /// Resets the database for new user.
        /// </summary>
        /// <returns>The database for new user.</returns>
        public async Task ResetDatabaseNewUser()
        {
            // Empties users, inventory products, spaces, space-visit links, points of sale,
            // visits, external promotions with their products, orders and evaluations, and the
            // last-visit product snapshot. Tables not listed here, such as Brand, Country, Photo,
            // Contact, InventoryPromotion and the survey tables, keep their rows. Each table is
            // loaded in full and its rows deleted one at a time, so a failure part way leaves the
            // earlier tables already emptied.
            var listUsers = await this.database.Table<AspNetUser>().ToListAsync();
            foreach (var item in listUsers)
            {
                await this.database.DeleteAsync(item);
            }

            var listinvProd = await this.database.Table<InventoryProduct>().ToListAsync();
            foreach (var item in listinvProd)
            {
                await this.database.DeleteAsync(item);
            }

            var listinvSpace = await this.database.Table<InventorySpace>().ToListAsync();
            foreach (var item in listinvSpace)
            {
                await this.database.DeleteAsync(item);
            }

            var listinvSpaceVisit = await this.database.Table<InventorySpaceVisit>().ToListAsync();
            foreach (var item in listinvSpaceVisit)
            {
                await this.database.DeleteAsync(item);
            }

            var listPOS = await this.database.Table<PointOfSale>().ToListAsync();
            foreach (var item in listPOS)
            {
                await this.database.DeleteAsync(item);
            }

            var listVisit = await this.database.Table<Visit>().ToListAsync();
            foreach (var item in listVisit)
            {
                await this.database.DeleteAsync(item);
            }

            var listPromo = await this.database.Table<ExternalPromotion>().ToListAsync();
            foreach (var item in listPromo)
            {
                await this.database.DeleteAsync(item);
            }

            var listPromoProd = await this.database.Table<ExternalPromotionProduct>().ToListAsync();
            foreach (var item in listPromoProd)
            {
                await this.database.DeleteAsync(item);
            }

            var listPromoOrder = await this.database.Table<ExternalPromotionOrder>().ToListAsync();
            foreach (var item in listPromoOrder)
            {
                await this.database.DeleteAsync(item);
            }

            var listPromoEval = await this.database.Table<ExternalPromotionEvaluation>().ToListAsync();
            foreach (var item in listPromoEval)
            {
                await this.database.DeleteAsync(item);
            }

            var listLastInvProd = await this.database.Table<InventoryProductLastVisit>().ToListAsync();
            foreach (var item in listLastInvProd)
            {
                await this.database.DeleteAsync(item);
            }
        }


        #region "AspNetUser"

        /// <summary>
        /// Saves the user.
        /// </summary>
        /// <returns>The user.</returns>
        /// <param name="user">User.</param>
        public async Task SaveUser(AspNetUser user)
        {
            // A user with no stored row is inserted. An existing one is overwritten only when the
            // stored DateUpd is not later than the incoming one: stored 10:00 and incoming 09:00
            // leaves the stored row as it is, while equal dates still update.
            var u = await this.GetUser(user.Id);
            if (u == null)
            {
                await this.database.InsertAsync(user);
            }
            else
            {
                if (u.DateUpd <= user.DateUpd)
                {
                    await this.database.UpdateAsync(user);
                }
            }
        }

        /// <summary>
        /// Gets the users.
        /// </summary>
        /// <returns>The users.</returns>
        public async Task<List<AspNetUser>> GetUsers()
        {
            return await this.database.Table<AspNetUser>().ToListAsync();
        }

        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <returns>The user.</returns>
        /// <param name="id">Identifier.</param>
        public async Task<AspNetUser> GetUser(string id)
        {
            // Exact match on the string Id. It returns null when no user has it, which SaveUser
            // uses to choose insert and CheckUser uses to spot an unknown login.
            return await this.database.Table<AspNetUser>().Where(i => i.Id == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Checks whether the login belongs to a user other than the stored ones.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <returns></returns>
        public async Task<bool> CheckUser(string id)
        {
            //Check if is the first login
            if ((await this.GetUsers()).Count == 0)
            {
                return false;
            }

            //Check if there is an user with this login
            if (await this.GetUser(id) != null)
            {
                return false;
            }

            // Reached only when at least one user is stored and none has this id. For example,
            // with user a stored, CheckUser(b) is true and CheckUser(a) is false, and with no
            // users stored any id gives false.
            return true;
        }
        #endregion

        #region "Brand"

        public async Task SaveBrands(List<Brand> brands)
        {
            // A null list is ignored. Each brand goes through SaveBrand, which has no date check,
            // so when the list holds the same Id twice the later copy is the one that stays.
            if (brands != null)
            {
                foreach (Brand brand in brands)
                {
                    await this.SaveBrand(brand);
                }
            }
        }

        public async Task SaveBrand(Brand brand)
        {
            if (brand != null)
            {
                // Unlike SaveUser there is no update date comparison: an existing brand with the
                // same Id is always overwritten.
                if (await this.GetBrand(brand.Id) == null)
                {
                    await this.database.InsertAsync(brand);
                }
                else
                {
                    await this.database.UpdateAsync(brand);
                }

            }
        }

        public async Task<List<Brand>> GetBrands()
        {
            // Only enabled brands, sorted by Order. Disabled brands stay stored and are still
            // found by either GetBrand.
            return await this.database.Table<Brand>().Where(b => b.Enabled == true).OrderBy(b => b.Order).ToListAsync();
        }

        /// <summary>
        /// Gets brands. Bool argument to filter competitors or not.
        /// </summary>
        /// <returns>The brands.</returns>
        /// <param name="competitors">If set to <c>true</c> competitors.</param>
        public async Task<List<Brand>> GetBrands(bool competitors)
        {
            // Combines the competitor flag with the enabled filter: true returns only competitor
            // brands, false only non-competitor brands, each sorted by Order.
            return await this.database.Table<Brand>().Where(b => b.isCompetitor == competitors && b.Enabled == true).OrderBy(b => b.Order).ToListAsync();
        }


        public async Task<Brand> GetBrand(long id)
        {
            return await this.database.Table<Brand>().Where(b => b.Id == id).FirstOrDefaultAsync();
        }
        public async Task<Brand> GetBrand(string name)
        {
            // Returns the first brand whose Name equals the argument, or null. No ORDER BY is
            // given, so when several brands share a name the one returned is not fixed by this
            // query.
            return await this.database.Table<Brand>().Where(b => b.Name == name).FirstOrDefaultAsync();
        }

        #endregion

        #region "Country"

        public async Task SaveCountries(List<Country> countries)
        {
            if (countries != null)
            {
                foreach (Country country in countries)
                {
                    await this.SaveCountry(country);
                }
            }
        }

        public async Task<int> SaveCountry(Country country)
        {
            // UpdateAsync matches on the primary key and returns the number of rows changed, so 0
            // means no stored country has that key and the row is inserted instead. The value
            // returned is that row count, not a key: 1 after either a successful update or an
            // insert.
            int id = await this.database.UpdateAsync(country);
            if (id == 0)
            {
                id = await this.database.InsertAsync(country);
            }
            return id;
        }

        public async Task<List<Country>> GetCountries()
        {
            return await this.database.Table<Country>().ToListAsync();
        }

        public async Task<Country> GetCountryByCountrya3(string countryA3)
        {
            // GetAsync looks up by primary key, so this finds the country whose key equals
            // countryA3. Unlike the FirstOrDefault queries in this class, it throws when no row
            // matches instead of returning null.
            return await this.database.GetAsync<Country>(countryA3);
        }

        public async Task<Country> GetCountryByCountrya2(string countryA2)
        {
            // Filters on the two-letter code instead, so an unknown code gives null rather than an
            // exception.
            return await this.database.Table<Country>().Where(c => c.countryA2 == countryA2).FirstOrDefaultAsync();
        }

        #endregion

        #region "Culture"

        public async Task SaveCultures(List<Culture> cultures)
        {
            if (cultures != null)
            {
                foreach (Culture culture in cultures)
                {
                    await this.SaveCulture(culture);
                }
            }
        }

        public async Task<int> SaveCulture(Culture culture)
        {
            // Same update-then-insert as SaveCountry, returning the affected row count rather than
            // a key.
            int id = await this.database.UpdateAsync(culture);
            if (id == 0)
            {
                id = await this.database.InsertAsync(culture);
            }
            return id;
        }

        public async Task<List<Culture>> GetCultures()
        {
            return await this.database.Table<Culture>().ToListAsync();
        }

        public async Task<Culture> GetCulture(string id)
        {
            // Primary-key lookup through GetAsync, so an unknown id throws rather than returning
            // null.
            return await this.database.GetAsync<Culture>(id);
        }

        #endregion

        #region "InventoryMktgMaterial"

        /// <summary>
        /// Saves the inventory mktg materials.
        /// </summary>
        /// <returns>The inventory mktg material.</returns>
        /// <param name="inventoryMktgMaterials">Inventory mktg materials.</param>
        public async Task SaveInventoryMktgMaterials(List<InventoryMktgMaterial> inventoryMktgMaterials)
        {
            if (inventoryMktgMaterials != null)
            {
                foreach (InventoryMktgMaterial mktgMaterial in inventoryMktgMaterials)
                {
                    await this.SaveInventoryMktgMaterial(mktgMaterial);
                }
            }
        }

        public async Task<int> SaveInventoryMktgMaterial(InventoryMktgMaterial inventoryMktgMaterial)
        {
            // Stays 0 unless a row is inserted. An update, an update skipped because the stored
            // dateUpd is later, and a null argument all return 0.
            int returnId = 0;

            if (inventoryMktgMaterial != null)
            {
                var storedMaterial = await this.GetInventoryMktgMaterial(inventoryMktgMaterial.id);

                if (storedMaterial == null)
                {
                    await this.database.InsertAsync(inventoryMktgMaterial);
                    // last_insert_rowid reports the rowid of the most recent insert made on this
                    // connection. For a table with an integer primary key, that is the key just
                    // assigned.
                    returnId = await this.database.ExecuteScalarAsync<int>("SELECT last_insert_rowid()");
                }
                else
                {
                    // Incoming data older than the stored dateUpd is dropped, and equal dates
                    // still overwrite.
                    if (storedMaterial.dateUpd <= inventoryMktgMaterial.dateUpd)
                    {
                        await this.database.UpdateAsync(inventoryMktgMaterial);
                    }
                }

            }

            return returnId;
        }


        public async Task<InventoryMktgMaterial> GetLastInsertedMktgMaterial(long idSpace, long idVisit)
        {
            // GetInventorySpaceVisit takes the visit id first and the space id second, the reverse
            // of this method's parameters. Without a link for the pair there can be no materials,
            // so null is returned.
            var isv = await this.GetInventorySpaceVisit(idVisit, idSpace);

            if (isv == null)
            {
                return null;
            }

            // Sorted newest first by dateIns, so among the materials recorded for this space in
            // this visit the latest one comes back.
            return await this.database.Table<InventoryMktgMaterial>().Where(m => m.idInvSpaceVisit == isv.id).OrderByDescending(m => m.dateIns).FirstOrDefaultAsync();
        }

        public async Task<List<InventoryMktgMaterial>> GetInventoryMktgMaterials()
        {
            return await this.database.Table<InventoryMktgMaterial>().ToListAsync();
        }

        public async Task<List<InventoryMktgMaterial>> GetInventoryMktgMaterials(long idSpace, long idVisit)
        {
            // Same link lookup as above. A missing link yields an empty list rather than null, so
            // callers such as QuitVisit can loop over the result directly.
            var isv = await this.GetInventorySpaceVisit(idVisit, idSpace);

            if (isv == null)
            {
                return new List<InventoryMktgMaterial>();
            }

            return await this.database.Table<InventoryMktgMaterial>().Where(m => m.idInvSpaceVisit == isv.id).ToListAsync();
        }

        public async Task<InventoryMktgMaterial> GetInventoryMktgMaterial(long id)
        {
            return await this.database.Table<InventoryMktgMaterial>().Where(p => p.id == id).FirstOrDefaultAsync();
        }

        public async Task<int> DeleteInventoryMktgMaterial(long idMktgMaterial)
        {
            // FindAsync returns the first match or null. The photo cleanup below runs even when no
            // material row was found, so photos still pointing at this material id are removed as
            // well. The returned count covers only the material row.
            var mktgMaterial = await this.database.FindAsync<InventoryMktgMaterial>(m => m.id == idMktgMaterial);

            int result = 0;
            if (mktgMaterial != null)
            {
                result = await this.database.DeleteAsync(mktgMaterial);
            }

            // delete the photos of this mktgMaterial
            var photos = await this.GetPhotosByIdMktgMaterial(idMktgMaterial);
            foreach (var photo in photos)
            {
                await this.DeletePhoto(photo.id);
            }

            return result;
        }

        public async Task<int> DeleteInventoryMktgMaterials(long idSpace, long idVisit)
        {
            int result = 0;
            // Only material rows are summed; photos removed by DeleteInventoryMktgMaterial do not
            // add to the count. For example, two materials with three photos each give 2.
            var listMktgMaterial = await this.GetInventoryMktgMaterials(idSpace, idVisit);

            foreach (var item in listMktgMaterial)
            {
                result += await this.DeleteInventoryMktgMaterial(item.id);
            }

            return result;
        }

        public async Task SaveInventoryMktgMaterialsCategories(List<InventoryMktgMaterialCategory> categories)
        {
            if (categories != null)
            {
                foreach (InventoryMktgMaterialCategory category in categories)
                {
                    await this.SaveInventoryMktgMaterialsCategory(category);
                }
            }
        }

        public async Task<int> SaveInventoryMktgMaterialsCategory(InventoryMktgMaterialCategory category)
        {
            // Update-then-insert on the primary key, returning the affected row count.
            int id = await this.database.UpdateAsync(category);
            if (id == 0)
            {
                id = await this.database.InsertAsync(category);
            }
            return id;
        }

        public async Task<List<InventoryMktgMaterialCategory>> GetInventoryMktgMaterialsCategories()
        {
            return await this.database.Table<InventoryMktgMaterialCategory>().ToListAsync();
        }

        public async Task<InventoryMktgMaterialCategory> GetInventoryMktgMaterialsCategory(int idCategory)
        {
            return await this.database.Table<InventoryMktgMaterialCategory>().Where(mmc => mmc.Id == idCategory).FirstOrDefaultAsync();
        }

        public async Task<int> SaveInventoryMktgMaterialInventoryMktgMaterialsCategory(InventoryMktgMaterialsCategories materialCategory)
        {
            // Link rows between a material and a category use the same update-then-insert on their
            // primary key.
            int id = await this.database.UpdateAsync(materialCategory);
            if (id == 0)
            {
                id = await this.database.InsertAsync(materialCategory);
            }
            return id;
        }

        public async Task<List<InventoryMktgMaterialsCategories>> GetInventoryMktgMaterialsInventoryMktgMaterialsCategories(int idMktgMaterial)
        {
            // Returns every category link of one material. The material id is an int here, while
            // GetSynchroInventoryMktgMaterialsCategories takes a long for the same column.
            return await this.database.Table<InventoryMktgMaterialsCategories>().Where(mmc => mmc.IdInvMktgMaterial == idMktgMaterial).ToListAsync();
        }
        #endregion

        #region "InventoryProduct"

        /// <summary>
        /// Saves the inventory products.
        /// </summary>
        /// <returns>The inventory product.</returns>
        /// <param name="inventoryProducts">Inventory products.</param>
        public async Task SaveInventoryProducts(List<InventoryProduct> inventoryProducts)
        {
            if (inventoryProducts != null)
            {
                foreach (InventoryProduct product in inventoryProducts)
                {
                    await this.SaveInventoryProduct(product);
                }
            }
        }

        public async Task<int> SaveInventoryProduct(InventoryProduct inventoryProduct)
        {

            if (inventoryProduct != null)
            {
                // There are three outcomes. An insert returns the new rowid, an update returns
                // UpdateAsync's row count, and a null product or an incoming dateUpd earlier than
                // the stored one returns 0.
                var ip = await this.GetInventoryProduct(inventoryProduct.id);

                if (ip == null)
                {
                    await this.database.InsertAsync(inventoryProduct);
                    return await this.database.ExecuteScalarAsync<int>("SELECT last_insert_rowid()");
                }
                else
                {
                    if (ip.dateUpd <= inventoryProduct.dateUpd)
                    {                        
                        return await this.database.UpdateAsync(inventoryProduct);
                    }
                }
            }
            return 0;
        }

        public async Task<List<InventoryProduct>> GetInventoryProducts()
        {
            return await this.database.Table<InventoryProduct>().ToListAsync();
        }

        public async Task<int> GetInventoryProductsOccurences(long visitId, string barcode)
        {
            // Counts, across every space-visit link of the visit, the products with this barcode
            // placed on a positive row. For example, two links holding 2 and 1 matching products
            // give 3, and products on row 0 or below are not counted. Each link costs one query,
            // and its matching rows are loaded only to take their Count.
            int occurrences = 0;
            List<InventorySpaceVisit> spaceVisits = await this.GetInventorySpaceVisits(visitId);  
            foreach (InventorySpaceVisit spaceVisit in spaceVisits)
            {
                occurrences += (await this.database.Table<InventoryProduct>().Where(p => p.idInvSpaceVisit == spaceVisit.id && p.barcode == barcode && p.row > 0).ToListAsync()).Count;
            }

            return occurrences;
        }

        public async Task<List<InventoryProduct>> GetInventoryProducts(long idSpace, long idVisit)
        {
            // The visit id goes first, as GetInventorySpaceVisit expects. A missing link gives an
            // empty list.
            var isv = await this.GetInventorySpaceVisit(idVisit, idSpace);

            if (isv == null)
            {
                return new List<InventoryProduct>();
            }

            // Every inventory type and row is returned, including row 0, unlike the filtered
            // overload below.
            return await this.database.Table<InventoryProduct>().Where(s => s.idInvSpaceVisit == isv.id).ToListAsync();
        }

        /// <summary>
        /// Gets the inventory products.
        /// </summary>
        /// <returns>The inventory products.</returns>
        /// <param name="idSpace">Identifier space.</param>
        /// <param name="idVisit">Identifier visit.</param>
        public async Task<List<InventoryProduct>> GetInventoryProducts(long idSpace, long idVisit, int inventoryType)
        {
            var isv = await this.GetInventorySpaceVisit(idVisit, idSpace);

            if (isv == null)
            {
                return new List<InventoryProduct>();
            }

            // Keeps products of the given inventoryType placed on a positive row, plus row-0
            // products whose barcode equals the literal in the query. Other row-0 products and any
            // negative-row products are left out.
            return await this.database.Table<InventoryProduct>().Where(s => s.idInvSpaceVisit == isv.id && s.inventoryType == inventoryType && (s.row > 0 || (s.row == 0 && s.barcode.Equals("123456789")))).ToListAsync();
        }
        /// <summary>
        /// Gets the inventory products.
        /// </summary>
        /// <returns>The inventory products.</returns>
        /// <param name="idSpace">Identifier space.</param>
        /// <param name="idVisit">Identifier visit.</param>
        public async Task<List<InventoryProduct>> GetInventoryProductsAlreadyDone(long idSpace, int inventoryType, long idVisit, long row, long column)
        {
            var isv = await this.GetInventorySpaceVisit(idVisit, idSpace);

            if (isv == null)
            {
                return new List<InventoryProduct>();
            }

            // Matches one cell of the space by row and column. The extra row > 0 test means a row
            // argument of 0 or less always gives an empty list.
            return await this.database.Table<InventoryProduct>().Where(s => s.idInvSpaceVisit == isv.id 
                                                                        && s.inventoryType == inventoryType 
                                                                        && s.row == row 
                                                                        && s.column == column
                                                                        && s.row > 0).ToListAsync();
        }

        public async Task<InventoryProduct> GetInventoryProduct(long id)
        {
            return await this.database.Table<InventoryProduct>().Where(p => p.id == id).FirstOrDefaultAsync();
        }

        public async Task<int> DeleteInventoryProduct(long id)
        {
            // Returns 1 when the product row was found and deleted, otherwise 0. Photos are not
            // touched here.
            var inventoryProduct = await this.database.FindAsync<InventoryProduct>(p => p.id == id);
            if (inventoryProduct != null)
            {
                return await this.database.DeleteAsync(inventoryProduct);
            }

            return 0;
        }

        public async Task<int> DeleteInventoryProducts(long idSpace, long idVisit)
        {
            int results = 0;
            // Uses the unfiltered overload, so every product of the space in this visit is
            // removed, whatever its inventory type or row.
            var listProducts = await this.GetInventoryProducts(idSpace, idVisit);

            foreach (var item in listProducts)
            {
                results += await this.DeleteInventoryProduct(item.id);
            }

            return results;
        }

        #endregion

        #region "InventoryPromotion"

        /// <summary>
        /// Saves the inventory promotions.
        /// </summary>
        /// <returns>The inventory promotion.</returns>
        /// <param name="inventoryPromotions">Inventory promotions.</param>
        public async Task SaveInventoryPromotions(List<InventoryPromotion> inventoryPromotions)
        {
            if (inventoryPromotions != null)
            {
                foreach (InventoryPromotion promotion in inventoryPromotions)
                {
                    await this.SaveInventoryPromotion(promotion);
                }
            }
        }

        public async Task SaveInventoryPromotion(InventoryPromotion inventoryPromotion)
        {
            if (inventoryPromotion != null)
            {
                // Inserts when no promotion has this id. Otherwise it overwrites only when the
                // stored dateUpd is not later than the incoming one.
                var ip = await this.GetInventoryPromotion(inventoryPromotion.id);

                if (ip == null)
                {
                    await this.database.InsertAsync(inventoryPromotion);
                }
                else
                {
                    if (ip.dateUpd <= inventoryPromotion.dateUpd)
                    {
                        await this.database.UpdateAsync(inventoryPromotion);
                    }
                }
            }
        }

        public async Task<List<InventoryPromotion>> GetInventoryPromotions()
        {
            return await this.database.Table<InventoryPromotion>().ToListAsync();
        }

        /// <summary>
        /// Gets the inventory promotions. Bool argument to competitors or not promotions
        /// </summary>
        /// <returns>The inventory promotions.</returns>
        /// <param name="idVisit">Identifier visit.</param>
        /// <param name="competitors">If set to <c>true</c> if competitors views.</param>
        /// <param name="generalPromotions">If set to <c>true</c> if general promotions views.</param>
        public async Task<List<InventoryPromotion>> GetInventoryPromotions(long idVisit, bool competitors = false, bool generalPromotions = false)
        {
            List<InventoryPromotion> response;
            // The two flags pick one of four filters on the visit's promotions. competitors
            // chooses idBrand equal to 1 (false) or any other brand (true), and generalPromotions
            // further keeps only promotions with a null or empty barcode. For example,
            // GetInventoryPromotions(5, true, true) returns visit 5's promotions of brands other
            // than 1 that have no barcode.
            if (!competitors)
            {
                if (!generalPromotions)
                {
                    response = await this.database.Table<InventoryPromotion>().Where(s => s.idVisit == idVisit && s.idBrand == 1).ToListAsync();
                }
                else
                {
                    response = await this.database.Table<InventoryPromotion>().Where(s => s.idVisit == idVisit && s.idBrand == 1 && (s.barcode == null || s.barcode == "")).ToListAsync();
                }
            }
            else
            {
                if (!generalPromotions)
                {
                    response = await this.database.Table<InventoryPromotion>().Where(s => s.idVisit == idVisit && s.idBrand != 1).ToListAsync();
                }
                else
                {
                    response = await this.database.Table<InventoryPromotion>().Where(s => s.idVisit == idVisit && s.idBrand != 1 && (s.barcode == null || s.barcode == "")).ToListAsync();
                }
            }

            return response;
        }

        public async Task<List<InventoryPromotion>> GetInventoryPromotions(long visitId, string barcode)
        {
            // Exact barcode match within the visit. An empty string matches only empty barcodes,
            // because SQL equality never matches NULL.
            return await this.database.Table<InventoryPromotion>().Where(s => s.idVisit == visitId && s.barcode == barcode).ToListAsync();
        }

        public async Task<InventoryPromotion> GetLastInventoryPromotion(long idVisit)
        {
            // Latest by dateIns among the visit's promotions, or null if the visit has none.
            return await this.database.Table<InventoryPromotion>().Where(s => s.idVisit == idVisit).OrderByDescending(s => s.dateIns).FirstOrDefaultAsync();
        }

        public async Task<InventoryPromotion> GetInventoryPromotion(long id)
        {
            return await this.database.Table<InventoryPromotion>().Where(p => p.id == id).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Gets the inventory promotion by visit and barcode.
        /// </summary>
        /// <returns>The inventory promotion.</returns>
        /// <param name="idVisit">Identifier visit.</param>
        /// <param name="barcode">Barcode.</param>
        public async Task<InventoryPromotion> GetInventoryPromotion(long idVisit, string barcode)
        {
            // Returns the first of possibly several promotions that share visit and barcode.
            // DeleteInventoryPromotions removes all of them.
            return await this.database.Table<InventoryPromotion>().Where(s => s.idVisit == idVisit && s.barcode == barcode).FirstOrDefaultAsync();
        }

        public async Task<int> DeleteInventoryPromotion(long idInventoryPromotion)
        {

            int deleted = 0;
            // The promotion's photos are deleted even when the promotion row itself was not found.
            // Only the promotion row counts toward the result.
            var inventoryPromotion = await this.database.FindAsync<InventoryPromotion>(p => p.id == idInventoryPromotion);
            if (inventoryPromotion != null)
            {
                deleted = await this.database.DeleteAsync(inventoryPromotion);
            }

            // get and delete the photos of this promotion
            var photos = await this.GetPhotosByIdPromotion(idInventoryPromotion);
            foreach (var photo in photos)
            {
                await this.DeletePhoto(photo.id);
            }

            photos = await this.GetPhotosByIdPromotion(idInventoryPromotion);

            return deleted;
        }

        public async Task<int> DeleteInventoryPromotions(long visitId, string barcode)
        {
            int deleted = 0;

            // Each matching promotion goes through DeleteInventoryPromotion, so its photos go with
            // it. The sum counts promotion rows only.
            var listIP = await this.database.Table<InventoryPromotion>().Where(p => p.idVisit == visitId && p.barcode == barcode).ToListAsync();

            foreach(InventoryPromotion ip in listIP)
            {
                deleted += await this.DeleteInventoryPromotion(ip.id);
            }

            return deleted;
        }

        public async Task DeleteInventoryPromotionPhotos(long idInventoryPromotion)
        {
            // Removes the photos linked to the promotion and leaves the promotion row in place.
            var photos = await this.GetPhotosByIdPromotion(idInventoryPromotion);
            foreach (var photo in photos)
            {
                await this.DeletePhoto(photo.id);
            }
            photos = await this.GetPhotosByIdPromotion(idInventoryPromotion);
        }

        public async Task DeleteInventorySpacePhotos(long idInventorySpace)
        {
            // Removes every photo whose idSpace matches, across all visits, and leaves the space
            // row itself.
            var photos = await this.GetPhotosByIdSpace(idInventorySpace);
            foreach (var photo in photos)
            {
                await this.DeletePhoto(photo.id);
            }
            photos = await this.GetPhotosByIdPromotion(idInventorySpace);
        }

        #endregion

        #region "InventorySpace"

        /// <summary>
        /// Saves the inventory spaces.
        /// </summary>
        /// <returns>The inventory space.</returns>
        /// <param name="inventorySpaces">Inventory spaces.</param>
        public async Task SaveInventorySpaces(List<InventorySpace> inventorySpaces, bool local = true)
        {
            // The local flag is passed through to SaveInventorySpace, where it chooses which key
            // identifies an existing row.
            if (inventorySpaces != null)
            {
                foreach (InventorySpace space in inventorySpaces)
                {
                    await this.SaveInventorySpace(space, local);
                }
            }
        }

        public async Task SaveInventorySpacesFromServer(List<InventorySpace> inventorySpaces)
        {
            if (inventorySpaces != null)
            {
                foreach (InventorySpace space in inventorySpaces)
                {
                    await this.SaveInventorySpaceFromServer(space);
                }
            }
        }

        public async Task<int> SaveInventorySpaceFromServer(InventorySpace inventorySpace)
        {
            int returnId = 0;

            if (inventorySpace != null)
            {
                // Matches on the server Id only and never updates: a space already stored with
                // this Id is left as it is, and its nested InventoryProducts are not saved.
                // Returns the new rowid after an insert, otherwise 0.
                var isp = await this.GetInventorySpaceFromServer(inventorySpace.Id);

                if (isp == null)
                {
                    await this.database.InsertAsync(inventorySpace);
                    returnId = await this.database.ExecuteScalarAsync<int>("SELECT last_insert_rowid()");
                }
            }
            return returnId;
        }

        public async Task<int> SaveInventorySpace(InventorySpace inventorySpace, bool local = true)
        {
            int returnId = 0;

            if (inventorySpace != null)
            {
                // With local true the existing row is found by localId, otherwise by the server
                // Id. A space whose chosen key matches no stored row is inserted.
                var isp = await this.GetInventorySpace(local ? inventorySpace.localId : inventorySpace.Id, local);

                if (isp == null)
                {
                    await this.database.InsertAsync(inventorySpace);
                    returnId = await this.database.ExecuteScalarAsync<int>("SELECT last_insert_rowid()");
                }
                else
                {
                    // Overwrites when the stored localDateUpd is not later than the incoming one,
                    // or when either date is missing. The null checks matter because a lifted <=
                    // on nullable dates is false when either side is null, so without them a row
                    // with no date could never be updated.
                    if (isp.localDateUpd <= inventorySpace.localDateUpd || isp.localDateUpd == null || inventorySpace.localDateUpd == null)
                    {
                        await this.database.UpdateAsync(inventorySpace);
                    }
                }

                // Nested products are saved after the space on every path, including when the
                // space update itself was skipped. Each one goes through SaveInventoryProduct with
                // its own date check.
                if (inventorySpace.InventoryProducts != null)
                {
                    // Save inventory products of this space
                    foreach (InventoryProduct inventoryProduct in inventorySpace.InventoryProducts)
                    {
                        await this.SaveInventoryProduct(inventoryProduct);
                    }
                }
            }
            // The rowid comes back only after an insert; an update or a skipped update returns 0.
            return returnId;
        }

        public async Task<List<InventorySpace>> GetInventorySpaces()
        {
            return await this.database.Table<InventorySpace>().ToListAsync();
        }

        /// <summary>
        /// Gets the inventory spaces.
        /// </summary>
        /// <returns>The inventory spaces.</returns>
        /// <param name="idPos">Identifier POS.</param>
        public async Task<List<InventorySpace>> GetInventorySpaces(long idPos)
        {
            // Removes from the point of sale's list every space that is the parent of another
            // space there, so only leaf spaces are returned. Two copies are loaded so the loop can
            // walk one while removing from the other. For example, with A (localId 5) and B
            // (parentId 5) at this point of sale, B's lookup finds row 5 and A is removed, leaving
            // [B].
            var inventoryspaces = await this.database.Table<InventorySpace>().Where(s => s.idPos == idPos).ToListAsync();
            var backupInventoryspaces = await this.database.Table<InventorySpace>().Where(s => s.idPos == idPos).ToListAsync();


            foreach (var inventorySpace in backupInventoryspaces)
            {
                var idParent = inventorySpace.parentId;
                // The parent is looked up among all stored spaces, not only this point of sale's.
                // If it belongs to another point of sale, Find returns null and Remove(null)
                // changes nothing.
                var invSpace = await this.database.Table<InventorySpace>().Where(s => s.localId == idParent).FirstOrDefaultAsync();
                if (invSpace != null)
                {
                    var parentSpace = inventoryspaces.Find(s => s.localId == idParent);

                    inventoryspaces.Remove(parentSpace);
                }
            }

            return inventoryspaces;
        }

        public async Task<List<InventorySpace>> GetEnabledInventorySpaces(long idPos, bool competitors = false)
        {

            List<InventorySpace> response;

            // Non-competitor spaces are those with idBrand 1 and competitor spaces have any other
            // brand, the same split GetInventoryPromotions uses. Disabled spaces are left out
            // either way.
            if (!competitors)
            {
                response = await this.database.Table<InventorySpace>().Where(s => s.idPos == idPos && s.idBrand == 1 && s.isEnabled == true).ToListAsync();
            }
            else
            {
                response = await this.database.Table<InventorySpace>().Where(s => s.idPos == idPos && s.idBrand != 1 && s.isEnabled == true).ToListAsync();
            }

            return response;
        }

        /// <summary>
        /// Gets the last synchronized inventory spaces.
        /// </summary>
        /// <remarks>
        /// Filters the last synchronized space. If at least one of visits of it has been uploaded correctly returns the space,
        /// otherwise it returns last synchronized space.
        /// </remarks>
        /// <returns>The last inventory spaces.</returns>
        /// <param name="idPos">Identifier POS.</param>
        public async Task<List<InventorySpace>> GetLastInventorySpaces(long idPos)
        {
            // Starts from the leaf spaces of the point of sale and drops any whose latest
            // space-visit link, by highest id, belongs to a visit with no upload date or with no
            // visit row. Spaces never linked to a visit are kept. If every space is dropped, the
            // full leaf list is returned instead. For example, with X last linked to an unuploaded
            // visit and Y to an uploaded one, the result is [Y].
            var inventorySpaces = await this.GetInventorySpaces(idPos);
            var backupInventorySpaces = await this.GetInventorySpaces(idPos);

            foreach (var inventorySpace in inventorySpaces)
            {
                var invSpaceVisit = await this.database.Table<InventorySpaceVisit>().Where(isv => isv.idInvSpace == inventorySpace.localId).OrderByDescending(isv => isv.id).FirstOrDefaultAsync();

                if (invSpaceVisit != null &&
                    (await this.database.Table<Visit>().Where(v => v.id == invSpaceVisit.idVisit && v.dateSynchroUpload != null).ToListAsync()).Count == 0)
                {
                    backupInventorySpaces.Remove(backupInventorySpaces.Find(sp => sp.localId == inventorySpace.localId));
                }
            }

            if (backupInventorySpaces.Count == 0)
            {
                return inventorySpaces;
            }

            return backupInventorySpaces;
        }

        /// <summary>
        /// Gets the inventory space.
        /// </summary>
        /// <returns>The inventory space.</returns>
        /// <param name="Id">Identifier.</param>
        public async Task<InventorySpace> GetInventorySpace(long Id, bool local = true)
        {
            InventorySpace space = null;

            // local chooses between matching localId and matching the server Id. Both branches
            // return null when nothing matches.
            if (local)
            {
                space = await this.database.Table<InventorySpace>().Where(s => s.localId == Id).FirstOrDefaultAsync();
            }
            else
            {
                space = await this.database.Table<InventorySpace>().Where(s => s.Id == Id).FirstOrDefaultAsync();
            }

            return space;
        }

        public async Task<InventorySpace> GetInventorySpaceFromServer(long serverId)
        {
            // Same query as GetInventorySpace with local set to false.
            return await this.database.Table<InventorySpace>().Where(s => s.Id == serverId).FirstOrDefaultAsync();
        }

        public async Task<int> DeleteInventorySpace(long idSpace)
        {
            // Deletes the row with this localId only. Products, photos and space-visit links of
            // the space are not touched here, which is why QuitVisit and DeleteVisit clear them
            // first.
            var inventorySpace = await this.database.Table<InventorySpace>().Where(s => s.localId == idSpace).FirstOrDefaultAsync();
            if (inventorySpace != null)
            {
                return await this.database.DeleteAsync(inventorySpace);
            }

            return 0;
        }

        public async Task EraseInventorySpace(long id)
        {
            //Delete inventory products of that inventoryspace
            var s = await this.GetInventorySpace(id);
            // Deletes the products listed on the space object by their id, leaving the space row
            // in place. The space must exist and its InventoryProducts list must be set, because
            // both are read without a null check.
            foreach (var product in s.InventoryProducts)
            {
                await this.DeleteInventoryProduct(product.id);
            }
        }

        #endregion

        #region "InventorySpaceType"

        public async Task SaveInventorySpaceTypes(List<InventorySpaceType> spaceTypes)
        {
            if (spaceTypes != null)
            {
                foreach (InventorySpaceType spaceType in spaceTypes)
                {
                    await this.SaveInventorySpaceType(spaceType);
                }
            }
        }

        public async Task<int> SaveInventorySpaceType(InventorySpaceType spaceType)
        {
            // Update-then-insert on the primary key, returning the affected row count.
            int id = await this.database.UpdateAsync(spaceType);
            if (id == 0)
            {
                id = await this.database.InsertAsync(spaceType);
            }
            return id;
        }

        public async Task<List<InventorySpaceType>> GetInventorySpaceTypes(bool isCompetitor)
        {
            // Competitor is read as a three-way value. Types with 1 are listed for both competitor
            // and non-competitor spaces, 3 only for competitors, and 2 only for non-competitors.
            // Only enabled types are returned, sorted by Order.
            if (isCompetitor)
            {
                return await this.database.Table<InventorySpaceType>().Where(ist => ist.Enabled && (ist.Competitor == 1 || ist.Competitor == 3)).OrderBy(ist => ist.Order).ToListAsync();
            }
            else
            {
                return await this.database.Table<InventorySpaceType>().Where(ist => ist.Enabled && (ist.Competitor == 1 || ist.Competitor == 2)).OrderBy(ist => ist.Order).ToListAsync();
            }
        }

        public async Task<InventorySpaceType> GetInventorySpaceType(int idInventorySpaceType)
        {
            return await this.database.Table<InventorySpaceType>().Where(ist => ist.Id == idInventorySpaceType).FirstOrDefaultAsync();
        }

        #endregion

        #region "InventorySpaceUpdate"

        public async Task<InventorySpaceUpdate> GetInventorySpaceUpdate(int IdInventorySpace, long IdVisit)
        {
            // Identified by the pair of space and visit, and the first match is returned.
            return await this.database.Table<InventorySpaceUpdate>().Where(isu => isu.IdInventorySpace == IdInventorySpace && isu.IdVisit == IdVisit).FirstOrDefaultAsync();
        }

        public async Task<List<InventorySpaceUpdate>> GetInventorySpacesUpdate(long IdVisit)
        {
            return await this.database.Table<InventorySpaceUpdate>().Where(isu => isu.IdVisit == IdVisit).ToListAsync();
        }

        public async Task SaveInventorySpaceUpdate(InventorySpaceUpdate inventorySpaceUpdate)
        {
            if (inventorySpaceUpdate != null)
            {
                // Upserts on the space and visit pair. When a row exists for the pair, its Id is
                // copied onto the incoming object, so UpdateAsync, which matches by primary key,
                // overwrites that row instead of matching none.
                InventorySpaceUpdate inventorySpaceUpdateInDb = await this.GetInventorySpaceUpdate(inventorySpaceUpdate.IdInventorySpace, inventorySpaceUpdate.IdVisit);
                if (inventorySpaceUpdateInDb == null)
                {
                    await this.database.InsertAsync(inventorySpaceUpdate);
                }
                else
                {
                    inventorySpaceUpdate.Id = inventorySpaceUpdateInDb.Id;
                    await this.database.UpdateAsync(inventorySpaceUpdate);
                }
            }
        }

        public async Task<int> DeleteInventorySpaceUpdate(int IdInventorySpace, long IdVisit)
        {
            InventorySpaceUpdate inventorySpaceUpdateToDelete = await this.GetInventorySpaceUpdate(IdInventorySpace, IdVisit);
            if (inventorySpaceUpdateToDelete == null)
            {
                return 0;
            }

            // After the pair lookup, the row is fetched again by its Id and then deleted. The
            // result is 1 when it was deleted and 0 when no row exists for the pair.
            var inventorySpaceUpdate = await this.database.FindAsync<InventorySpaceUpdate>(isu => isu.Id == inventorySpaceUpdateToDelete.Id);
            if (inventorySpaceUpdate != null)
            {
                return await this.database.DeleteAsync(inventorySpaceUpdate);
            }

            return 0;
        }

        public async Task<int> DeleteInventorySpacesUpdateByIdVisit(long IdVisit)
        {
            var inventorySpacesUpdate = await this.GetInventorySpacesUpdate(IdVisit);
            // Counts the rows found for the visit, each of which is passed to
            // DeleteInventorySpaceUpdate. It is not the sum of what that call reports as deleted.
            int result = 0;
            foreach (var item in inventorySpacesUpdate)
            {
                await this.DeleteInventorySpaceUpdate(item.IdInventorySpace, IdVisit);
                result++;
            }

            return result;
        }

        #endregion

        #region "InventorySpaceVisit"

        /// <summary>
        /// Saves the inventory space visit.
        /// </summary>
        /// <returns>The inventory space visit.</returns>
        /// <param name="idVisit">Identifier visit.</param>
        /// <param name="idInventorySpace">Identifier inventory space.</param>
        public async Task<int> SaveInventorySpaceVisit(long idVisit, long idInventorySpace)
        {
            // Always inserts a new link without checking for an existing one. Calling it twice for
            // the same visit and space therefore stores two links, and GetInventorySpaceVisit
            // returns whichever one it finds first. The result is the new link's rowid.
            var invSpaceVisit = new InventorySpaceVisit()
            {
                idInvSpace = idInventorySpace,
                idVisit = idVisit
            };

            await this.database.InsertAsync(invSpaceVisit);

            return await this.database.ExecuteScalarAsync<int>("SELECT last_insert_rowid()");
        }

        /// <summary>
        /// Gets the inventory space visit.
        /// </summary>
        /// <returns>The inventory space visit.</returns>
        /// <param name="idVisit">Identifier visit.</param>
        /// <param name="idInventorySpace">Identifier inventory space.</param>
        public async Task<InventorySpaceVisit> GetInventorySpaceVisit(long idVisit, long idInventorySpace)
        {
            // Callers such as GetInventoryProducts take (idSpace, idVisit) and pass them here
            // reversed to fit this visit-first order.
            return await this.database.Table<InventorySpaceVisit>().Where(i => i.idInvSpace == idInventorySpace && i.idVisit == idVisit).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Gets the inventory space visits.
        /// </summary>
        /// <returns>The inventory space visits.</returns>
        /// <param name="idVisit">Identifier visit.</param>
        public async Task<List<InventorySpaceVisit>> GetInventorySpaceVisits(long idVisit)
        {
            return await this.database.Table<InventorySpaceVisit>().Where(v => v.idVisit == idVisit).ToListAsync();
        }

        public async Task<int> DeleteSpaceVisit(long id)
        {
            // Removes only the link row. Inventory rows that reference its id stay unless they
            // were deleted first, as QuitVisit and DeleteVisit do.
            var spaceVisit = await this.database.FindAsync<InventorySpaceVisit>(isv => isv.id == id);

            if (spaceVisit != null)
            {
                return await this.database.DeleteAsync(spaceVisit);
            }

            return 0;
        }

        public async Task<int> DeleteSpaceVisitByIdSpace(long idSpace)
        {
            int count = 0;
            // Removes every link of the space across all visits and returns how many were deleted.
            var spaceVisit = await this.database.Table<InventorySpaceVisit>().Where(i => i.idInvSpace == idSpace).ToListAsync();

            foreach (var spVis in spaceVisit)
            {
                count += await this.database.DeleteAsync(spVis);
            }

            return count;
        }
        #endregion

        #region "LastUpdates"

        /// <summary>
        /// Saves the last update date for a table.
        /// </summary>
        /// <returns>The last update.</returns>
        /// <param name="lastUpdate">Last update.</param>
        public async Task SaveLastUpdate(LastUpdates lastUpdate)
        {
            // Keyed by TableName. A table with no record gets one inserted; otherwise UpdateAsync
            // overwrites the row matching the object's primary key.
            if (await this.GetLastUpdate(lastUpdate.TableName) == null)
            {
                await this.database.InsertAsync(lastUpdate);
            }
            else
            {
                await this.database.UpdateAsync(lastUpdate);
            }
        }

        /// <summary>
        /// Gets the last update.
        /// </summary>
        /// <returns>The last update.</returns>
        /// <param name="tableName">Table name.</param>
        public async Task<LastUpdates> GetLastUpdate(string tableName)
        {
            // Returns null when the table has never been recorded, which SaveLastUpdate uses to
            // choose insert.
            return await this.database.Table<LastUpdates>().Where(u => u.TableName == tableName).FirstOrDefaultAsync();
        }

        #endregion

        #region "Planogram"


        public async Task<List<Planogram>> GetPlanograms(int idChain)
        {
            return await this.database.Table<Planogram>().Where(p => p.IdChain == idChain).ToListAsync();
        }

        public async Task<List<Planogram>> GetPlanograms(int idChain, int cluster)
        {
            // A cluster of -1 widens the query to every cluster of the chain. Any other value,
            // including 0, must match exactly.
            if (cluster == -1)
            {
                return await this.GetPlanograms(idChain);
            }
            return await this.database.Table<Planogram>().Where(p => p.IdChain == idChain && p.Cluster == cluster).ToListAsync();
        }

        /// <summary>
        /// Gets the detail of a Planogram.
        /// </summary>
        /// <returns>A planogram for one POS.</returns>
        /// <param name="idPlanogram">Identifier planogram.</param>
        public async Task<Planogram> GetPlanogram(int idPlanogram)
        {
            return await this.database.Table<Planogram>().Where(p => p.Id == idPlanogram).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Saves the planograms.
        /// </summary>
        /// <returns>The planograms.</returns>
        /// <param name="planograms">Planograms.</param>
        public async Task SavePlanograms(List<Planogram> planograms)
        {
            if (planograms != null)
            {
                foreach (Planogram planogram in planograms)
                {
                    await this.SavePlanogram(planogram);
                }
            }
        }

        public async Task<int> DeletePlanogram(int idPlanogram)
        {
            var planogram = await this.database.Table<Planogram>().Where(pl => pl.Id == idPlanogram).FirstOrDefaultAsync();
            if (planogram != null)
            {
                return await this.database.DeleteAsync(planogram);
            }
            return 0;
        }


        public async Task SavePlanogram(Planogram planogram)
        {
            if (planogram != null)
            {
                // Insert-or-overwrite by Id, with no date check.
                if (await this.GetPlanogram(planogram.Id) == null)
                {
                    await this.database.InsertAsync(planogram);
                }
                else
                {
                    await this.database.UpdateAsync(planogram);
                }
            }
        }

        #endregion

        #region "PlanogramUpdate"

        public async Task SavePlanogramUpdate(PlanogramUpdate planogramUpdate)
        {
            if (planogramUpdate != null)
            {
                // Upserts on the planogram and point-of-sale pair, copying the stored Id so the
                // update hits the existing row.
                PlanogramUpdate planoUpdate = await this.GetPlanogramUpdate(planogramUpdate.IdPlano, planogramUpdate.IdPos);
                if (planoUpdate == null)
                {
                    await this.database.InsertAsync(planogramUpdate);
                }
                else
                {
                    planogramUpdate.Id = planoUpdate.Id;
                    await this.database.UpdateAsync(planogramUpdate);
                }
            }
        }

        public async Task<PlanogramUpdate> GetPlanogramUpdate(int idPlanogramUpdate)
        {
            return await this.database.Table<PlanogramUpdate>().Where(pu => pu.Id == idPlanogramUpdate).FirstOrDefaultAsync();
        }

        public async Task<PlanogramUpdate> GetPlanogramUpdate(int idPlanogram, int idPos)
        {
            return await this.database.Table<PlanogramUpdate>().Where(pu => pu.IdPlano == idPlanogram && pu.IdPos == idPos).FirstOrDefaultAsync();
        }

        public async Task<List<PlanogramUpdate>> GetPlanogramsUpdate(int idChain)
        {
            return await this.database.Table<PlanogramUpdate>().Where(pu => pu.IdChain == idChain).ToListAsync();
        }

        public async Task<List<PlanogramUpdate>> GetPlanogramsUpdateByIdPos(int idPos)
        {
            // Used by QuitVisit and DeleteVisit to clear the point of sale's planogram updates.
            return await this.database.Table<PlanogramUpdate>().Where(pu => pu.IdPos == idPos).ToListAsync();
        }

        public async Task DeletePlanogramUpdate(int idPlanogramUpdate)
        {
            var planogramUpdate = await this.database.Table<PlanogramUpdate>().Where(pu => pu.Id == idPlanogramUpdate).FirstOrDefaultAsync();
            if (planogramUpdate != null)
            {
                await this.database.DeleteAsync(planogramUpdate);
            }
        }

        #endregion

        #region "PointOfSale"

        /// <summary>
        /// Saves the POSs.
        /// </summary>
        /// <returns>The POSs.</returns>
        /// <param name="poss">Poss.</param>
        public async Task SavePointOfSales(List<PointOfSale> poss)
        {
            if (poss != null)
            {
                foreach (PointOfSale pos in poss)
                {
                    await this.SavePointOfSale(pos);
                }
            }
        }

        public async Task SavePointOfSale(PointOfSale pos)
        {
            if (pos != null)
            {
                // Inserted when missing, otherwise overwritten only if the stored DateUpd is not
                // later than the incoming one. SaveVisit calls this for the point of sale attached
                // to each visit.
                var p = await this.GetPointOfSale(pos.Id);

                if (p == null)
                {
                    await this.database.InsertAsync(pos);
                }
                else
                {
                    if (p.DateUpd <= pos.DateUpd)
                    {
                        await this.database.UpdateAsync(pos);
                    }
                }
            }
        }

        public async Task<List<PointOfSale>> GetPointOfSales()
        {
            return await this.database.Table<PointOfSale>().ToListAsync();
        }

        public async Task<PointOfSale> GetPointOfSale(long id)
        {
            // Returns null for an unknown id, and the visit readers then leave visit.pos null.
            return await this.database.Table<PointOfSale>().Where(p => p.Id == id).FirstOrDefaultAsync();
        }


        #endregion

        #region "PromotionType"

        public async Task SavePromotionTypes(List<PromotionType> promotionTypes)
        {
            if (promotionTypes != null)
            {
                foreach (PromotionType promotionType in promotionTypes)
                {
                    await this.SavePromotionType(promotionType);
                }
            }
        }
        public async Task<int> SavePromotionType(PromotionType promotionType)
        {
            // Update-then-insert on the primary key, returning the affected row count.
            int id = await this.database.UpdateAsync(promotionType);
            if (id == 0)
            {
                id = await this.database.InsertAsync(promotionType);
            }
            return id;
        }

        public async Task<List<PromotionType>> GetPromotionTypes()
        {
            // Enabled types only, sorted by Order.
            return await this.database.Table<PromotionType>().Where(pt => pt.Enabled == true).OrderBy(pt => pt.Order).ToListAsync();
        }

        public async Task<PromotionType> GetPromotionTypes(int promotionType)
        {
            // Returns the single promotion type whose Id equals the argument, or null.
            return await this.database.Table<PromotionType>().Where(pt => pt.Id == promotionType).FirstOrDefaultAsync();
        }

        #endregion

        #region "Visit"

        /// <summary>
        /// Saves the visits.
        /// </summary>
        /// <returns>The visits.</returns>
        /// <param name="visits">Visits.</param>
        public async Task SaveVisits(List<Visit> visits)
        {
            // Each visit is saved with checkDates false, so no date mismatch report is sent.
            if (visits != null)
            {
                foreach (Visit visit in visits)
                {
                    await this.SaveVisit(visit);
                }
            }
        }

        public async Task SaveVisit(Visit visit, bool checkDates = false)
        {
            if (visit != null)
            {
                // GetVisit also loads the point of sale, but only the visit row's dates are
                // compared here.
                Visit visitInDb = await this.GetVisit(visit.id);
                if (visitInDb == null)
                {
                    await this.database.InsertAsync(visit);
                }
                else
                {
                    // With checkDates set and the stored dateUpd later than the incoming one, both
                    // dates are reported through ConnectionManager on a background task and any
                    // failure is swallowed; the older incoming visit is then not written by the
                    // test below. Both dates have values here, since a lifted > on nullable dates
                    // is false when either is null, so .Value cannot throw.
                    if (checkDates && visitInDb.dateUpd > visit.dateUpd)
                    {
                        try
                        {
                            await Task.Run(() => ConnectionManager.DefaultManager.sendError("Functions checkout check dates: " + visitInDb.dateUpd.Value.ToString("yyyy/MM/dd hh:mm:ss") + " " + visit.dateUpd.Value.ToString("yyyy/MM/dd hh:mm:ss")));
                        }
                        catch
                        {
                        }
                    }
                    // Overwrites only when the stored dateUpd is not later. When either date is
                    // null the comparison is false and the stored row stays as it is.
                    if (visitInDb.dateUpd <= visit.dateUpd)
                    {
                        await this.database.UpdateAsync(visit);
                        Visit returnVisit = await this.GetVisit(visit.id);
                    }
                }

                // The point of sale carried by the visit is saved on every path, even when the
                // visit itself was not updated.
                if (visit.pos != null)
                {
                    // updating the pos of that visit
                    await this.SavePointOfSale(visit.pos);
                }
            }
        }

        public async Task<List<Visit>> GetVisits()
        {
            // Loads every visit, then runs one query per visit to fill pos, so n visits cost n + 1
            // queries. pos stays null when the point of sale is missing.
            var visits = await this.database.Table<Visit>().ToListAsync();
            foreach (var visit in visits)
            {
                visit.pos = await this.GetPointOfSale(visit.idPos);
            }

            return visits;
        }

        /// <summary>
        /// Gets the imposed visits.
        /// </summary>
        /// <returns>The imposed visits.</returns>
        public async Task<List<Visit>> GetImposedVisits()
        {
            // Open mandatory visits come first, followed by scheduled ones. Both lists are read
            // through App.Database rather than this instance.
            List<Visit> allVisits = await App.Database.GetMandatoryVisitsByState((int)VisitState.Open);
            allVisits.AddRange(await App.Database.GetMandatoryVisitsByState((int)VisitState.Scheduled));
            return allVisits;
        }

        public async Task<List<Visit>> GetAutoschedulableVisits()
        {
            // Visits whose type is 2, each with its point of sale loaded.
            var autoSchedulableVisits = await this.database.Table<Visit>().Where(v => v.type == 2).ToListAsync();
            foreach (var visit in autoSchedulableVisits)
            {
                visit.pos = await this.GetPointOfSale(visit.idPos);
            }

            return autoSchedulableVisits;
        }

        /// <summary>
        /// Gets the mandatory visits by state.
        /// </summary>
        /// <returns>The mandatory visits by state.</returns>
        /// <param name="state">State.</param>
        public async Task<List<Visit>> GetMandatoryVisitsByState(int state)
        {
            // Filters on both state and the mandatory type, then loads each visit's point of sale.
            var visits = await this.database.Table<Visit>().Where(v => v.state == state && v.type == (int)VisitType.Mandatory).ToListAsync();
            foreach (var visit in visits)
            {
                visit.pos = await this.GetPointOfSale(visit.idPos);
            }

            return visits;
        }

        public async Task<Visit> GetVisit(long id)
        {
            var visit = await this.database.Table<Visit>().Where(v => v.id == id).FirstOrDefaultAsync();
            if (visit != null)
            {
                visit.pos = await this.GetPointOfSale(visit.idPos);
            }
            return visit;
        }

        public async Task<Visit> GetLastVisit(long idPos)
        {
            // Latest by dateConfirmedForExec. Unlike GetVisit, pos is not loaded here.
            return await this.database.Table<Visit>().Where(v => v.idPos == idPos).OrderByDescending(v => v.dateConfirmedForExec).FirstOrDefaultAsync();
        }

        public async Task QuitVisit(long idVisit)
        {
            // Undoes the work done in a visit while keeping the visit row. The data collected for
            // it is deleted, then the check-in fields and upload date are cleared and the visit is
            // saved again. The visit must exist, because v and later v.pos are read without a null
            // check.
            Visit v = await this.GetVisit(idVisit);

            //Getting POS Visit
            foreach (var invSpace in await this.GetInventorySpaces(v.idPos))
            {
                //Getting Marketing Material Inventory for POS
                foreach (var invMktMat in await this.GetInventoryMktgMaterials(invSpace.localId, idVisit))
                {
                    // DeleteInventoryMktgMaterial also deletes each material's photos.
                    await this.DeleteInventoryMktgMaterial(invMktMat.id);
                }

                //Getting Products Inventory for POS
                var invProducts = await this.GetInventoryProducts(invSpace.localId, idVisit);
                foreach (var invProduct in invProducts)
                {
                    await this.DeleteInventoryProduct(invProduct.id);
                }

                //Getting Photos Inventory for POS
                foreach (var invPhoto in await this.GetPhotosByIdSpace(invSpace.localId))
                {
                    // Photos are matched by space only, so every photo of the space is removed,
                    // whatever visit it was taken in.
                    await this.DeletePhoto(invPhoto.id);
                }

                //Getting Space Inventory for POS
                if (!invSpace.dateSynchro.HasValue)
                {
                    // Spaces that have a dateSynchro keep their row, and only spaces never
                    // synchronized are deleted. The loop only reaches spaces returned by
                    // GetInventorySpaces, which leaves out spaces that are parents of another
                    // space.
                    await this.DeleteInventorySpace(invSpace.localId);
                }
            }

            //Getting Space Visit 
            var spaceVisits = await this.GetInventorySpaceVisits(idVisit);
            // Links are removed after the per-space deletions above, because those look up this
            // visit's products and materials through the links.
            foreach (var spaceVisit in spaceVisits)
            {
                await this.DeleteSpaceVisit(spaceVisit.id);
            }

            //Getting Promotion Inventory for POS
            var InvPromotions = await this.GetSynchroInventoryPromotions(idVisit);
            foreach (var invPromo in InvPromotions)
            {
                // DeleteInventoryPromotion removes each promotion's photos along with it.
                await this.DeleteInventoryPromotion(invPromo.id);
            }

            //Getting Photos Visit
            var photos = await this.GetPhotosByIdVisit(idVisit);
            foreach (var photo in photos)
            {
                await this.DeletePhoto(photo.id);
            }

            //Getting Answer Visit
            var listAnswer = await this.GetAnswers(idVisit);
            foreach (var ans in listAnswer)
            {
                await this.DeleteAnswer(ans.Id);
            }

            //Getting Orders Visit
            var orders = await this.GetOrder(idVisit);
            foreach (var ord in orders)
            {
                await this.DeleteOrder(ord.Id);
            }

            // Planogram updates are cleared for the whole point of sale, not only for this visit.
            var listPlanogramUpdate = await this.GetPlanogramsUpdateByIdPos(v.pos.Id);
            foreach (var planUpdate in listPlanogramUpdate)
            {
                await this.DeletePlanogramUpdate(planUpdate.Id);
            }

            var listContacts = await this.GetContacts(v.pos.Id);
            foreach (var contact in listContacts)
            {
                // Only contacts still waiting to be sent, flagged for insert or update, are
                // removed, and synchronized contacts stay. The delete goes through App.Database.
                if (contact.toBeInserted || contact.toBeUpdated)
                {
                    await App.Database.DeleteContact(contact.localId);
                }
            }

            // Removes the space updates recorded for this visit.
            await this.DeleteInventorySpacesUpdateByIdVisit(idVisit);

            // Removes this visit's external promotion evaluations, which DeleteVisit does not
            // touch.
            await this.DeleteExternalPromotionEvaluation(idVisit);

            //Delete Inventory Products Last Visit
            await DeleteLastInventoryProductsByIdPos(v.idPos);

            // v was read from the same row, so its dateUpd equals the stored one, and SaveVisit's
            // <= test lets this reset through when that date is set.
            v.dateCheckIn = null;
            v.latCheckIn = 0.0;
            v.lngCheckIn = 0.0;
            v.dateSynchroUpload = null;
            await this.SaveVisit(v);
        }

        /// <summary>
        /// Deletes the visit. <returns>Int</returns>
        /// </summary>
        /// <param name="idVisit">Identifier visit.</param>
        public async Task<int> DeleteVisit(long idVisit)
        {
            Visit v = await this.GetVisit(idVisit);
            // Returns 0 and changes nothing while the point of sale has a finished visit that has
            // not been uploaded. Otherwise it clears the same dependent data as QuitVisit, then
            // removes the visit row. Unlike QuitVisit, it deletes every leaf space of the point of
            // sale whatever its dateSynchro, and it leaves contacts, evaluations and last-visit
            // products alone. The visit must exist, since v is read without a null check.
            if(await App.Database.CheckVisitNotSynchronized(v.idPos))
            {
                return 0;
            }

            //Getting POS Visit
            foreach (var invSpace in await this.GetInventorySpaces(v.idPos))
            {
                //Getting Marketing Material Inventory for POS
                foreach (var invMktMat in await this.GetInventoryMktgMaterials(invSpace.localId, idVisit))
                {
                    await this.DeleteInventoryMktgMaterial(invMktMat.id);
                }

                //Getting Products Inventory for POS
                var invProducts = await this.GetInventoryProducts(invSpace.localId, idVisit);
                foreach (var invProduct in invProducts)
                {
                    await this.DeleteInventoryProduct(invProduct.id);
                }

                //Getting Photos Inventory for POS
                foreach (var invPhoto in await this.GetPhotosByIdSpace(invSpace.localId))
                {
                    await this.DeletePhoto(invPhoto.id);
                }

                //Getting Space Inventory for POS
                await this.DeleteInventorySpace(invSpace.localId);
            }

            //Getting Space Visit 
            foreach (var spaceVisit in await this.GetInventorySpaceVisits(idVisit))
            {
                // As in QuitVisit, the links go after the per-space deletions that look them up.
                await this.DeleteSpaceVisit(spaceVisit.id);
            }

            //Getting Promotion Inventory for POS
            foreach (var invPromo in await this.GetSynchroInventoryPromotions(idVisit))
            {
                await this.DeleteInventoryPromotion(invPromo.id);
            }

            //Getting Photos Visit
            foreach (var photo in await this.GetPhotosByIdVisit(idVisit))
            {
                await this.DeletePhoto(photo.id);
            }

            //Getting Answer Visit
            foreach (var ans in await this.GetAnswers(idVisit))
            {
                await this.DeleteAnswer(ans.Id);
            }

            //Getting Orders Visit
            foreach (var ord in await this.GetOrder(idVisit))
            {
                await this.DeleteOrder(ord.Id);
            }

            // v.pos is filled by GetVisit and is null when the point of sale row is missing.
            var listPlanogramUpdate = await this.GetPlanogramsUpdateByIdPos(v.pos.Id);
            foreach (var planUpdate in listPlanogramUpdate)
            {
                await this.DeletePlanogramUpdate(planUpdate.Id);
            }

            await this.DeleteInventorySpacesUpdateByIdVisit(idVisit);

            // The visit row is read again, without loading pos, and deleted last. The result is 1
            // when it was found and removed, otherwise 0.
            Visit visit = await this.database.Table<Visit>().Where(vis => vis.id == idVisit).FirstOrDefaultAsync();
            if (visit != null)
            {
                return await this.database.DeleteAsync(visit);
            }

            return 0;
        }

        public async Task<int> DeleteOpenedVisits()
        {
            int count = 0;
            // Every visit not in the Finished state goes through DeleteVisit. Visits it declines
            // because their point of sale has an unuploaded finished visit add 0 to the count.
            var visits = await this.database.Table<Visit>().Where(v => v.state != (int)VisitState.Finished).ToListAsync();
            foreach (var visit in visits)
            {
                count += await this.DeleteVisit(visit.id);
            }

            return count;
        }

        /// <summary>
        /// Exist open visit.
        /// </summary>
        /// <returns>The open visit.</returns>
        /// <param name="idVisit">Identifier visit.</param>
        public async Task<bool> CheckOpenVisit(int idVisit)
        {
            // True only when the visit exists and is in the Open state.
            var opened = await this.database.Table<Visit>().Where(v => v.id == idVisit && v.state == (int)VisitState.Open).ToListAsync();
            return opened.Count > 0;
        }

        public async Task<List<Visit>> GetOpenVisits()
        {
            return await this.database.Table<Visit>().Where(v => v.state == (int)VisitState.Open).ToListAsync();
        }

        public async Task<int> DeleteOldVisits()
        {
            // Candidates are finished visits that have been uploaded. Each is passed to
            // DeleteVisit once its upload lies more than Constants.maxDaysStorage days from now,
            // so if the limit were 30, an upload 31 days ago would be deleted and one 29 days ago
            // kept. DeleteVisit's own guard still applies.
            var visits = await this.database.Table<Visit>().Where(v => v.state == (int)VisitState.Finished && v.dateSynchroUpload != null).ToListAsync();
            int count = 0;
            foreach (var vi in visits)
            {
                DateTime now = DateTime.UtcNow;
                // The query only returned rows with dateSynchroUpload set, so the cast from the
                // nullable date cannot fail.
                TimeSpan span = (now - (DateTime)vi.dateSynchroUpload);
                double days = span.TotalDays;
                // Math.Abs makes a date in the future count the same as one in the past.
                days = Math.Abs(days);
                if (days > Constants.maxDaysStorage)
                {
                    count += await this.DeleteVisit(vi.id);
                }
            }

            return count;
        }

        /// <summary>
        /// Check if the lastVisit of that POS have not been synchronized
        /// </summary>
        /// <param name="idPos"></param>
        /// <returns></returns>
        public async Task<bool> CheckVisitNotSynchronized(int idPos)
        {
            // True when the point of sale has at least one finished visit with no upload date.
            // Open or scheduled visits do not count. DeleteVisit uses this as its guard.
            var list = await this.database.Table<Visit>().Where(v => v.idPos == idPos && v.dateSynchroUpload == null && v.state == (int)VisitState.Finished).ToListAsync();

            return list.Count > 0;
        }

        /// <summary>
        /// Check if the last Visit have not been synchronized
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckLastVisitNotSynchronized()
        {
            // Takes the most recently uploaded visit. The result is true when that upload lies
            // more than Constants.MaxDaysLastSynchroDate days from now, and false when no visit
            // has ever been uploaded or the latest upload is recent enough.
            var v = await this.database.Table<Visit>().Where(visi => visi.dateSynchroUpload != null).OrderByDescending(visi => visi.dateSynchroUpload).FirstOrDefaultAsync();

            if (v == null)
            {
                return false;
            }

            DateTime now = DateTime.UtcNow;
            double differenceInDays = Math.Abs((now - (DateTime)v.dateSynchroUpload).TotalDays);
            if (differenceInDays > Constants.MaxDaysLastSynchroDate)
            {
                return true;
            }


            return false;
        }

        #endregion

        #region "VisitNote"

        public async Task SaveVisitNote(VisitNote note)
        {
            if (note != null)
            {

                // Keeps one note per visit: notes already stored for the visit are deleted before
                // the new one is inserted, so the latest save replaces them.
                List<VisitNote> toDelete = await this.database.Table<VisitNote>().Where(n => n.visitId == note.visitId).ToListAsync();
                foreach (var item in toDelete)
                {
                    await this.database.DeleteAsync(item);
                }
                await this.database.InsertAsync(note);
            }
        }

        #endregion

        #region "VisitRating"

        public async Task SaveVisitRating(VisitRating rating)
        {
            if (rating != null)
            {

                // Same replace-on-save rule as SaveVisitNote, leaving one rating per visit.
                List<VisitRating> toDelete = await this.database.Table<VisitRating>().Where(n => n.visitId == rating.visitId).ToListAsync();
                foreach (var item in toDelete)
                {
                    await this.database.DeleteAsync(item);
                }
                await this.database.InsertAsync(rating);
            }
        }

        #endregion

        #region "Photo"

        /// <summary>
        /// Saves the photos.
        /// </summary>
        /// <returns>The photos.</returns>
        /// <param name="photos">Photos.</param>
        public async Task SavePhotos(List<Photo> photos)
        {
            if (photos != null)
            {
                foreach (Photo photo in photos)
                {
                    await this.SavePhoto(photo);
                }
            }
        }



        /// <summary>
        /// Saves the photo.
        /// </summary>
        /// <returns>The photo.</returns>
        /// <param name="photo">Photo.</param>
        public async Task<long> SavePhoto(Photo photo)
        {
            if (photo != null)
            {
                // A photo whose id matches no row is inserted and the new rowid returned; an
                // existing one is overwritten and its own id returned. -1 means the argument was
                // null.
                if (await this.GetPhoto(photo.id) == null)
                {
                    await this.database.InsertAsync(photo);
                    return await this.database.ExecuteScalarAsync<long>("SELECT last_insert_rowid()");
                }
                else
                {
                    await this.database.UpdateAsync(photo);
                    return photo.id;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets the photos.
        /// </summary>
        /// <returns>The photos.</returns>
        public async Task<List<Photo>> GetPhotos()
        {
            return await this.database.Table<Photo>().ToListAsync();
        }

        /// <summary>
        /// Gets the photos.
        /// </summary>
        /// <returns>The photos.</returns>
        /// <param name="idVisit">Identifier visit.</param>
        public async Task<List<Photo>> GetPhotosByIdVisit(long idVisit = 0)
        {
            // The default of 0 makes a call without an argument return photos whose idVisit is 0.
            return await this.database.Table<Photo>().Where(p => p.idVisit == idVisit).ToListAsync();
        }

        /// <summary>
        /// Gets the photos.
        /// </summary>
        /// <returns>The photos.</returns>
        /// <param name="idMktgMaterial">Identifier mktgMaterial.</param>
        public async Task<List<Photo>> GetPhotosByIdMktgMaterial(long idMktgMaterial = 0)
        {
            return await this.database.Table<Photo>().Where(p => p.idMktgMaterial == idMktgMaterial).ToListAsync();
        }

        /// <summary>
        /// Gets the photos promotion.
        /// </summary>
        /// <returns>The photos promotion.</returns>
        /// <param name="idPromotion">Identifier promotion.</param>
        public async Task<List<Photo>> GetPhotosByIdPromotion(long idPromotion = 0)
        {
            return await this.database.Table<Photo>().Where(p => p.idPromotion == idPromotion).ToListAsync();
        }

        /// <summary>
        /// Gets the photos space.
        /// </summary>
        /// <returns>The photos space.</returns>
        /// <param name="idSpace">Identifier space.</param>
        public async Task<List<Photo>> GetPhotosByIdSpace(long idSpace = 0)
        {
            return await this.database.Table<Photo>().Where(p => p.idSpace == idSpace).ToListAsync();
        }

        public async Task<List<Photo>> GetPhotosByIdSpaceVisit(long idSpaceVisit, int type)
        {
            // Filters by space-visit link and photo type; the overload below ignores type.
            return await this.database.Table<Photo>().Where(p => p.idSpaceVisit == idSpaceVisit && p.type == type).ToListAsync();
        }

        public async Task<List<Photo>> GetPhotosByIdSpaceVisit(long idSpaceVisit)
        {
            return await this.database.Table<Photo>().Where(p => p.idSpaceVisit == idSpaceVisit).ToListAsync();
        }

        /// <summary>
        /// Gets the photos.
        /// </summary>
        /// <returns>The photos.</returns>
        /// <param name="idVisit">Identifier visit.</param>
        /// <param name="idSpace">Identifier space.</param>
        /// <param name="idPromotion">Identifier promotion.</param>
        /// <param name="idMktgMaterial">Identifier mktgMaterial.</param>
        public async Task<List<Photo>> GetPhotos(long idVisit = 0, long idSpace = 0, long idPromotion = 0, long idMktgMaterial = 0)
        {
            // All four ids must match exactly, so 0 means not linked rather than any. For example,
            // GetPhotos(idVisit: 5) returns visit 5's photos that have no space, promotion or
            // material.
            return await this.database.Table<Photo>().Where(p => p.idVisit == idVisit && p.idSpace == idSpace && p.idPromotion == idPromotion && p.idMktgMaterial == idMktgMaterial).ToListAsync();
        }

        public async Task<Photo> GetPhoto(long id)
        {
            return await this.database.Table<Photo>().Where(p => p.id == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Deletes the photo.
        /// </summary>
        /// <returns>The photo.</returns>
        /// <param name="id">Identifier.</param>
        public async Task<int> DeletePhoto(long id)
        {
            // Deletes only the database row, returning 1 when it was found and 0 otherwise.
            var photo = await this.database.FindAsync<Photo>(p => p.id == id);
            if (photo != null)
            {
                return await this.database.DeleteAsync(photo);
            }

            return 0;
        }

        #endregion

        #region "Survey Management"

        /// <summary>
        /// Set all surveySchedule with ChainId=null and compiled=false to compiled for not update this Survey Schedule record.
        /// </summary>
        /// <returns>The SurveySchedule Compiled.</returns>
        /// <param name="surveyHeaderId">surveyHeaderId.</param>
        public async Task SetSurveyScheduleCompiled(long surveyHeaderId)
        {
            // Marks every chain-less schedule of the survey as compiled. GetSurveys offers
            // chain-less schedules only while Compiled is false, so after this call the survey is
            // no longer listed through them. Schedules tied to a chain are untouched.
            var surveySchedules = await this.database.Table<SurveySchedule>().Where(s => s.SurveyHeaderId == surveyHeaderId && s.ChainId == null).ToListAsync();
            foreach (SurveySchedule schedule in surveySchedules)
            {
                schedule.Compiled = true;
                await this.database.UpdateAsync(schedule);
            }

        }

        /// <summary>
        /// Saves the surveys.
        /// </summary>
        /// <returns>The SurveyData.</returns>
        /// <param name="surveys">Surveys.</param>
        public async Task SaveSurveys(List<Survey> surveys)
        {
            if (surveys != null)
            {
                foreach (Survey survey in surveys)
                {
                    await this.SaveSurvey(survey);
                }
            }
        }

        /// <summary>
        /// Saves the survey header.
        /// </summary>
        /// <returns>The SurveyHeader.</returns>
        /// <param name="surveyHeader">Survey header.</param>
        private async Task<bool> SaveSurveyHeader(SurveyHeader surveyHeader)
        {
            // Update-then-insert on the primary key. The bool compares the affected row count with
            // 1, and SaveSurvey ignores the result, as it does for the other private saves below.
            int id = await this.database.UpdateAsync(surveyHeader);
            if (id == 0)
            {
                id = await this.database.InsertAsync(surveyHeader);
            }
            return id > 1;
        }

        /// <summary>
        /// Saves the survey section.
        /// </summary>
        /// <returns>The SurveySection.</returns>
        /// <param name="surveySection">Survey section.</param>
        private async Task<bool> SaveSurveySection(SurveySection surveySection)
        {
            int id = await this.database.UpdateAsync(surveySection);
            if (id == 0)
            {
                id = await this.database.InsertAsync(surveySection);
            }
            return id > 1;
        }

        /// <summary>
        /// Saves the survey question.
        /// </summary>
        /// <returns>The SurveyQuestion.</returns>
        /// <param name="surveyQuestion">Survey question.</param>
        private async Task<bool> SaveSurveyQuestion(SurveyQuestion surveyQuestion)
        {
            int id = await this.database.UpdateAsync(surveyQuestion);
            if (id == 0)
            {
                id = await this.database.InsertAsync(surveyQuestion);
            }
            return id > 1;
        }

        /// <summary>
        /// Saves the SurveyOptionGroup.
        /// </summary>
        /// <returns>The SurveyOption.</returns>
        /// <param name="surveyOptionGroup">Survey option group.</param>
        private async Task<bool> SaveSurveyOptionGroup(SurveyOptionGroup surveyOptionGroup)
        {
            int id = await this.database.UpdateAsync(surveyOptionGroup);
            if (id == 0)
            {
                id = await this.database.InsertAsync(surveyOptionGroup);
            }
            return id > 1;
        }

        /// <summary>
        /// Saves the SurveyOptionChoice.
        /// </summary>
        /// <returns>The SurveyOption.</returns>
        /// <param name="surveyOptionChoice">Survey option choice.</param>
        private async Task<bool> SaveSurveyOptionChoice(SurveyOptionChoice surveyOptionChoice)
        {
            int id = await this.database.UpdateAsync(surveyOptionChoice);
            if (id == 0)
            {
                id = await this.database.InsertAsync(surveyOptionChoice);
            }
            return id > 1;
        }

        /// <summary>
        /// Saves the SurveyQuestionOption.
        /// </summary>
        /// <returns>The SurveyOption.</returns>
        /// <param name="surveyQuestionOption">Survey question option.</param>
        private async Task<bool> SaveSurveyQuestionOption(SurveyQuestionOption surveyQuestionOption)
        {
            int id = await this.database.UpdateAsync(surveyQuestionOption);
            if (id == 0)
            {
                id = await this.database.InsertAsync(surveyQuestionOption);
            }
            return id > 1;
        }

        /// <summary>
        /// Saves the SurveySchedule.
        /// </summary>
        /// <returns>The SurveySchedule.</returns>
        /// <param name="surveySchedule">Survey Schedule.</param>
        private async Task<bool> SaveSurveySchedule(SurveySchedule surveySchedule)
        {
            int id = await this.database.UpdateAsync(surveySchedule);
            if (id == 0)
            {
                id = await this.database.InsertAsync(surveySchedule);
            }
            return id > 1;
        }

        /// <summary>
        /// Saves the SurveyData.
        /// </summary>
        /// <returns>The SurveyData.</returns>
        /// <param name="survey">Survey data.</param>
        public async Task SaveSurvey(Survey survey)
        {
            // Writes the whole survey tree from the top down: header, then each section and its
            // questions, each question's option group, option choices and question options, and
            // finally the schedules. Every part is upserted by primary key, so saving a survey
            // again overwrites its rows but never deletes parts missing from the incoming survey.
            if (survey != null)
            {
                await this.SaveSurveyHeader(survey.header);
                if (survey.Sections != null)
                {
                    foreach (SurveySectionQuestions secQuest in survey.Sections)
                    {
                        await this.SaveSurveySection(secQuest.Section);

                        if (secQuest.Questions != null)
                        {
                            foreach (SurveyQuestionExtended quest in secQuest.Questions)
                            {
                                await this.SaveSurveyQuestion(quest.Question);

                                // quest.OptionGroups is read without a null check, so every
                                // question must carry that object even when its group and choices
                                // are null.
                                if (quest.OptionGroups.OptionGroup != null)
                                {
                                    await this.SaveSurveyOptionGroup(quest.OptionGroups.OptionGroup);
                                }
                                if (quest.OptionGroups.OptionChoices != null)
                                {
                                    foreach (SurveyOptionChoice option in quest.OptionGroups.OptionChoices)
                                    {
                                        await this.SaveSurveyOptionChoice(option);
                                    }
                                }
                                if (quest.QuestionOptions != null)
                                {
                                    foreach (SurveyQuestionOption queOpt in quest.QuestionOptions)
                                    {
                                        await this.SaveSurveyQuestionOption(queOpt);
                                    }
                                }

                            }
                        }
                    }
                }
                if (survey.Schedule != null)
                {
                    foreach (SurveySchedule schedule in survey.Schedule)
                    {
                        await this.SaveSurveySchedule(schedule);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the survey data.
        /// </summary>
        /// <returns>The survey data.</returns>
        /// <param name="idSurvey">Identifier survey.</param>
        public async Task<Survey> GetSurvey(long idSurvey)
        {
            // Rebuilds the tree SaveSurvey writes and returns null when no header has this id.
            // Sections and questions are sorted by Order, as are each question's choices. Each
            // question costs three more queries, for its group, its choices and its question
            // options.
            Survey survey = new Survey();
            SurveyHeader surveyHeader = await this.database.Table<SurveyHeader>().Where(s => s.Id == idSurvey).FirstOrDefaultAsync();
            if (surveyHeader == null)
            {
                return null;
            }

            List<SurveySection> surveySections = await this.database.Table<SurveySection>().Where(s => s.SurveyHeaderId == surveyHeader.Id).OrderBy(s => s.Order).ToListAsync();
            List<SurveySchedule> surveySchedules = await this.database.Table<SurveySchedule>().Where(s => s.SurveyHeaderId == surveyHeader.Id).ToListAsync();
            List<SurveySectionQuestions> surveySectionQuestions = new List<SurveySectionQuestions>();

            foreach (SurveySection surveySection in surveySections)
            {
                SurveySectionQuestions surveySectionQuestion = new SurveySectionQuestions();
                List<SurveyQuestionExtended> surveyQuestionsExtended = new List<SurveyQuestionExtended>();
                List<SurveyQuestion> surveyQuestions = await this.database.Table<SurveyQuestion>().Where(q => q.SurveySectionId == surveySection.Id).OrderBy(q => q.Order).ToListAsync();
                foreach (SurveyQuestion surveyQuestion in surveyQuestions)
                {
                    SurveyQuestionExtended surveyQuestionExtended = new SurveyQuestionExtended();
                    SurveyOptionGroupOptionChoiches surveyOptionGroupOptionChoiches = new SurveyOptionGroupOptionChoiches();
                    // The group is looked up by the question's OptionGroupId and is null when no
                    // group row has that id. The choices use the same id.
                    SurveyOptionGroup surveyOptionGroup = await this.database.Table<SurveyOptionGroup>().Where(g => g.Id == surveyQuestion.OptionGroupId).FirstOrDefaultAsync();
                    List<SurveyOptionChoice> surveyOptionChoices = await this.database.Table<SurveyOptionChoice>().Where(o => o.OptionGroupId == surveyQuestion.OptionGroupId).OrderBy(o => o.Order).ToListAsync();
                    surveyOptionGroupOptionChoiches.OptionGroup = surveyOptionGroup;
                    surveyOptionGroupOptionChoiches.OptionChoices = surveyOptionChoices;
                    surveyQuestionExtended.OptionGroups = surveyOptionGroupOptionChoiches;
                    surveyQuestionExtended.Question = surveyQuestion;
                    List<SurveyQuestionOption> surveyQuestionOptions = await this.database.Table<SurveyQuestionOption>().Where(qo => qo.QuestionId == surveyQuestion.Id).ToListAsync();
                    surveyQuestionExtended.QuestionOptions = surveyQuestionOptions;
                    surveyQuestionsExtended.Add(surveyQuestionExtended);
                }
                surveySectionQuestion.Section = surveySection;
                surveySectionQuestion.Questions = surveyQuestionsExtended;
                surveySectionQuestions.Add(surveySectionQuestion);
            }

            survey.header = surveyHeader;
            survey.Sections = surveySectionQuestions;
            survey.Schedule = surveySchedules;
            return survey;
        }

        public async Task<List<Survey>> GetSurveys(long idPos)
        {
            // Returns null, not an empty list, when the point of sale is unknown.
            PointOfSale pos = await this.GetPointOfSale(idPos);
            if (pos == null)
            {
                return null;
            }

            //Getting Surveys by Schedule
            var now = DateTime.UtcNow;
            // A schedule applies when it is enabled, the current UTC time falls between DateFrom
            // and DateTo inclusive, and it either belongs to the point of sale's chain or has no
            // chain and is not yet compiled.
            var surveysSchedule = await this.database.Table<SurveySchedule>().Where(s => s.IsEnabled && s.DateFrom <= now && now <= s.DateTo && (s.ChainId == pos.IdChain || (s.ChainId == null && s.Compiled == false))).ToListAsync();

            //Preparing the list result
            List<Survey> surveys = new List<Survey>();
            foreach (var surveySchedule in surveysSchedule)
            {
                // One survey per header even when several schedules point to it. Schedules for
                // headers 7, 7 and 9 yield two surveys, 7 then 9, in schedule order.
                if (surveys.Where(s => s.header.Id == surveySchedule.SurveyHeaderId).ToList().Count == 0)
                {
                    surveys.Add(await this.GetSurvey(surveySchedule.SurveyHeaderId));
                }
            }

            return surveys;
        }


        public async Task<long> GetSurveyOptionChoice(int optionGroupId, int position)
        {
            // position is a zero-based index into the group's choices sorted by Order. Position 0
            // gives the first choice's Id, and a position past the end throws
            // ArgumentOutOfRangeException from the list indexer.
            var choices = await this.database.Table<SurveyOptionChoice>().Where(oc => oc.OptionGroupId == optionGroupId).OrderBy(oc => oc.Order).ToListAsync();
            return choices[position].Id;

        }

        public async Task SaveAnswer(long visitId, int questionId, long optionChoiceid, int optionType, string answer = "")
        {
            // For non-text inputs the answer is stored against the question option that links this
            // question to the chosen option, and such an option must exist because its Id is read
            // without a null check. Text answers store QuestionOptionId 0 and carry the text in
            // AnswerText. Each call inserts a new answer row, and earlier answers to the question
            // are not replaced.
            SurveyQuestionOption surveyQuestionOption = null;

            if (optionType != (int)SurveyInputTypes.Text)
            {
                await this.database.Table<SurveyQuestionOption>().ToListAsync();
                surveyQuestionOption = await this.database.Table<SurveyQuestionOption>().Where(qo => qo.QuestionId == questionId && qo.OptionChoiceId == optionChoiceid).FirstOrDefaultAsync();
            }

            SurveyAnswer surveyAnswer = new SurveyAnswer();
            surveyAnswer.QuestionId = questionId;
            if (optionType == (int)SurveyInputTypes.Text)
            {
                surveyAnswer.QuestionOptionId = 0;
            }
            else
            {
                surveyAnswer.QuestionOptionId = surveyQuestionOption.Id;
            }
            surveyAnswer.AnswerText = answer;
            surveyAnswer.DateIns = DateTime.UtcNow;
            // The user id is read from the application properties. The userId key must be present,
            // since the dictionary indexer throws for a missing key.
            surveyAnswer.UserId = Xamarin.Forms.Application.Current.Properties["userId"].ToString();
            surveyAnswer.UserIns = Xamarin.Forms.Application.Current.Properties["userId"].ToString();
            surveyAnswer.VisitId = visitId;
            await this.database.InsertAsync(surveyAnswer);
        }

        /// <summary>
        /// Gets all answers for this visit.
        /// </summary>
        /// <returns>The answers.</returns>
        /// <param name="idVisit">VisitId.</param>
        public async Task<List<SurveyAnswer>> GetAnswers(long idVisit)
        {
            // Every answer of the visit, across all surveys, the same rows GetSurveyAnswers
            // returns.
            return await this.database.Table<SurveyAnswer>().Where(a => a.VisitId == idVisit).ToListAsync();
        }

        /// <summary>
        /// Deletes the answer.
        /// </summary>
        /// <returns>Int.</returns>
        /// <param name="idAnswer">Identifier answer.</param>
        public async Task<int> DeleteAnswer(long idAnswer)
        {
            var result = await this.database.FindAsync<SurveyAnswer>(sa => sa.Id == idAnswer);
            if (result != null)
            {
                return await this.database.DeleteAsync(result);
            }

            return 0;
        }

        /// <summary>
        /// Checks whether any question of the survey has been answered in the visit.
        /// </summary>
        /// <param name="idSurvey"></param>
        /// <param name="idVisit"></param>
        /// <returns></returns>
        public async Task<bool> CheckIfCompiledSurvey(long idSurvey, long idVisit)
        {
            // Walks the survey's sections and questions and returns true at the first question
            // with any answer in this visit. It returns false when nothing is answered or the
            // survey has no questions.
            SurveyHeader surveyHeader = await this.database.Table<SurveyHeader>().Where(s => s.Id == idSurvey).FirstOrDefaultAsync();
            List<SurveySection> surveySections = await this.database.Table<SurveySection>().Where(s => s.SurveyHeaderId == surveyHeader.Id).ToListAsync();

            foreach (SurveySection surveySection in surveySections)
            {
                List<SurveyQuestion> surveyQuestions = await this.database.Table<SurveyQuestion>().Where(q => q.SurveySectionId == surveySection.Id).ToListAsync();
                foreach (SurveyQuestion surveyQuestion in surveyQuestions)
                {
                    List<SurveyAnswer> ansq = await this.database.Table<SurveyAnswer>().Where(a => a.QuestionId == surveyQuestion.Id && a.VisitId == idVisit).ToListAsync();
                    if (ansq.Count > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Gets all answers for this visit.
        /// </summary>
        /// <returns>The answers.</returns>
        /// <param name="idVisit">VisitId.</param>
        public async Task<List<SurveyAnswer>> GetSurveyAnswers(long idVisit)
        {
            return await this.database.Table<SurveyAnswer>().Where(a => a.VisitId == idVisit).ToListAsync();
        }
        #endregion

        #region "Order"


        public async Task SaveOrder(Order order)
        {
            if (order != null)
            {
                // Always inserts; there is no update path for orders here.
                await this.database.InsertAsync(order);
            }
        }

        /// <summary>
        /// Deletes the order.
        /// </summary>
        /// <returns>Int.</returns>
        /// <param name="idOrder">Identifier order.</param>
        public async Task<int> DeleteOrder(long idOrder)
        {
            var order = await this.database.FindAsync<Order>(o => o.Id == idOrder);

            if (order != null)
            {
                return await this.database.DeleteAsync(order);
            }

            return 0;
        }

        public async Task<List<Order>> GetOrder(long idVisit)
        {
            // Returns every order of the visit as a list.
            return await this.database.Table<Order>().Where(o => o.IdVisit == idVisit).ToListAsync();
        }

        public async Task<List<OrderFulfillmentType>> GetOrderFulfillmentTypes()
        {
            // All fulfillment types, sorted by Id.
            return await this.database.Table<OrderFulfillmentType>().OrderBy(ft => ft.Id).ToListAsync();
        }

        /// <summary>
        /// Saves the order fulfillment type.
        /// </summary>
        /// <returns>The order fulfillment type.</returns>
        /// <param name="orderFulfillmentType">orderFulfillmentType.</param>
        public async Task SaveOrderFulfillmentType(OrderFulfillmentType orderFulfillmentType)
        {
            if (orderFulfillmentType != null)
            {
                // Insert-or-overwrite by Id, with no date check.
                if (await this.GetOrderFulfillmentType(orderFulfillmentType.Id) == null)
                {
                    await this.database.InsertAsync(orderFulfillmentType);
                }
                else
                {
                    await this.database.UpdateAsync(orderFulfillmentType);
                }
            }
        }

        /// <summary>
        /// Saves the order fulfillment types.
        /// </summary>
        /// <returns>The order fulfillment types.</returns>
        /// <param name="orderFulfillmentTypes">orderFulfillmentTypes.</param>
        public async Task SaveOrderFulfillmentTypes(List<OrderFulfillmentType> orderFulfillmentTypes)
        {
            if (orderFulfillmentTypes != null)
            {
                foreach (OrderFulfillmentType fulfillmentType in orderFulfillmentTypes)
                {
                    await this.SaveOrderFulfillmentType(fulfillmentType);
                }
            }
        }

        /// <summary>
        /// Gets the order fulfillment type.
        /// </summary>
        /// <returns>The order types id.</returns>
        /// <param name="id">Identifier.</param>
        public async Task<OrderFulfillmentType> GetOrderFulfillmentType(long id)
        {
            return await this.database.Table<OrderFulfillmentType>().Where(ft => ft.Id == id).FirstOrDefaultAsync();
        }



        #endregion

        #region "DataFeedProduct"

        public async Task<List<DataFeedProduct>> GetDataFeedProducts()
        {
            return await this.database.Table<DataFeedProduct>().ToListAsync();
        }

        /// <summary>
        /// With all four filters empty no condition can be true, so a call that leaves every filter
        /// empty returns an empty list, not every product. The parameterless overload above returns
        /// them all.
        /// </summary>
        public async Task<List<DataFeedProduct>> GetDataFeedProducts(string sku = "", string ean = "", string name = "", string inkFamily = "")
        {
            // A product matches when any one of the non-empty filters matches. Sku, name and ink
            // family are compared case-insensitively, while the EAN comparison keeps its case.
            return await this.database.Table<DataFeedProduct>().Where(p => (ean != "" && p.Ean.Contains(ean)) ||
                                                                         (sku != "" && p.Sku.ToLower().Contains(sku.ToLower())) ||
                                                                         (name != "" && p.ProductName.ToLower().Contains(name.ToLower())) ||
                                                                         (inkFamily != "" && p.InkFamily.ToLower().Contains(inkFamily.ToLower()))).ToListAsync();
        }

        public async Task<DataFeedProduct> GetDataFeedProductBySku(string sku = "")
        {
            // Exact SKU match, first row or null.
            return await this.database.Table<DataFeedProduct>().Where(p => p.Sku == sku).FirstOrDefaultAsync();
        }

        public async Task<DataFeedProduct> GetDataFeedProduct(string ean = "")
        {
            // Matches when the stored EAN contains the argument as a substring, so an empty ean
            // matches any row with an EAN and the first one comes back.
            return await this.database.Table<DataFeedProduct>().Where(p => p.Ean.Contains(ean)).FirstOrDefaultAsync();
        }

        public async Task<DataFeedProduct> GetDataFeedProduct(string ean = "", string sku = "")
        {
            // Exact match on both EAN and SKU. SaveDataFeedProduct uses it to find the row to
            // update.
            return await this.database.Table<DataFeedProduct>().Where(p => p.Ean == ean && p.Sku == sku).FirstOrDefaultAsync();
        }

        public async Task<int> DeleteDataFeedProducts()
        {
            // DeleteAllAsync returns how many rows it removed, and that count is the result. The
            // table is then dropped and created again from the model class.
            var number = await this.database.DeleteAllAsync<DataFeedProduct>();
            await this.database.DropTableAsync<DataFeedProduct>();
            await this.database.CreateTableAsync<DataFeedProduct>();

            return number;
        }

        public async Task SaveDataFeedProducts(List<DataFeedProduct> products)
        {
            if (products != null)
            {
                // InsertAllAsync with true runs every insert in one transaction, so a failure
                // stores none of the list. Rows are appended without checking for existing ones.
                await this.database.InsertAllAsync(products, true);
            }
        }

        public async Task SaveOrUpdateDataFeedProducts(List<DataFeedProduct> products)
        {
            if (products != null)
            {
                foreach (DataFeedProduct product in products)
                {
                    await this.SaveDataFeedProduct(product);
                }
            }
        }

        public async Task SaveDataFeedProduct(DataFeedProduct product)
        {
            // Rows are matched on the exact EAN and SKU pair through App.Database. On a match the
            // stored Id is copied across, so UpdateAsync overwrites that row.
            var prod = await App.Database.GetDataFeedProduct(product.Ean, product.Sku);

            if (prod == null)
            {
                await this.database.InsertAsync(product);
            }
            else
            {
                product.Id = prod.Id;
                await this.database.UpdateAsync(product);
            }
        }


        #endregion

        #region DataFeedProductCompetitors
        public async Task<List<DataFeedProductCompetitors>> GetDataFeedProductsCompetitors()
        {
            return await this.database.Table<DataFeedProductCompetitors>().ToListAsync();
        }

        public async Task<List<DataFeedProductCompetitors>> GetDataFeedProductsCompetitors(int brand)
        {
            // Every competitor product whose merged brand equals the argument.
            return await this.database.Table<DataFeedProductCompetitors>().Where(p => p.MergedProductBrand == brand).ToListAsync();
        }

        public async Task<List<DataFeedProductCompetitors>> GetDataFeedProductsCompetitors(int brand, string sku = "", string ean = "", string name = "")
        {
            // Requires the brand, a non-null merged name and at least one matching non-empty
            // filter. Only the name filter ignores case; EAN and SKU are plain substring matches.
            var data = await this.database.Table<DataFeedProductCompetitors>().Where(p => p.MergedProductBrand == brand && p.MergedProductName != null
                && ((ean != "" && p.Ean.Contains(ean)) || (sku != "" && p.Sku.Contains(sku)) || (name != "" && p.ProductName.ToLower().Contains(name.ToLower())))
                ).ToListAsync();

            // Keeps the first row of each merged product name, in the order the query returned
            // them, so three rows sharing one merged name collapse to one.
            return data.GroupBy(g => g.MergedProductName).Select(x => x.First()).ToList();
        }

        public async Task<int> DeleteDataFeedProductsCompetitors()
        {
            int number = 0;
            // Rows are deleted one by one so they can be counted, then the table is dropped and
            // recreated.
            var list = await this.database.Table<DataFeedProductCompetitors>().ToListAsync();
            foreach (var item in list)
            {
                number += await this.database.DeleteAsync(item);
            }

            await this.database.DropTableAsync<DataFeedProductCompetitors>();
            await this.database.CreateTableAsync<DataFeedProductCompetitors>();

            return number;
        }

        public async Task SaveDataFeedProductsCompetitors(List<DataFeedProductCompetitors> products)
        {
            if (products != null)
            {
                // Appended in one transaction, with no check for rows already stored.
                await this.database.InsertAllAsync(products, true);
            }
        }

        public async Task SaveOrUpdateDataFeedProductsCompetitors(List<DataFeedProductCompetitors> products)
        {
            if (products != null)
            {
                foreach (DataFeedProductCompetitors product in products)
                {
                    await this.SaveDataFeedProductCompetitors(product);
                }
            }
        }

        public async Task SaveDataFeedProductCompetitors(DataFeedProductCompetitors product)
        {
            if (product != null)
            {
                // Matched by EAN containment, so an existing row whose EAN contains the incoming
                // one as a substring is overwritten: a stored 12345 matches an incoming 234. An
                // empty incoming EAN matches the first row with any EAN.
                var prod = await this.GetDataFeedProductCompetitors(product.Ean);

                if (prod == null)
                {
                    await this.database.InsertAsync(product);
                }
                else
                {
                    product.Id = prod.Id;
                    await this.database.UpdateAsync(product);
                }
            }
        }

        public async Task<DataFeedProductCompetitors> GetDataFeedProductCompetitors(string ean)
        {
            return await this.database.Table<DataFeedProductCompetitors>().Where(p => p.Ean.Contains(ean)).FirstOrDefaultAsync();
        }

        #endregion

        #region Sync
        public async Task<List<Visit>> GetSynchroVisits()
        {
            // Finished visits not yet uploaded, leaving out any visit with id 0.
            return await this.database.Table<Visit>().Where(v => v.dateSynchroUpload == null && v.state == (int)VisitState.Finished && v.id != 0).ToListAsync();
        }

        public async Task<List<InventorySpace>> GetSynchroInventorySpaces(long idPos)
        {
            // Spaces of the point of sale that have no dateSynchro yet.
            return await this.database.Table<InventorySpace>().Where(s => s.idPos == idPos && s.dateSynchro == null).ToListAsync();
        }

        public async Task<List<Planogram>> GetSynchroPlanograms(int idChain)
        {
            // Every planogram of the chain; there is no synchronization filter.
            return await this.database.Table<Planogram>().Where(p => p.IdChain == idChain).ToListAsync();
        }

        public async Task<List<InventorySpaceVisit>> GetSynchroInventorySpaceVisits(long idVisit)
        {
            return await this.database.Table<InventorySpaceVisit>().Where(v => v.idVisit == idVisit).ToListAsync();
        }

        public async Task<List<InventoryPromotion>> GetSynchroInventoryPromotions(long idVisit)
        {
            return await this.database.Table<InventoryPromotion>().Where(ip => ip.idVisit == idVisit).ToListAsync();
        }

        public async Task<List<InventoryProduct>> GetSynchroInventoryProducts(long idInvSpaceVisit)
        {
            // Products of the space-visit link with a quantity of zero or more. Negative
            // quantities are left out.
            return await this.database.Table<InventoryProduct>().Where(ip => ip.idInvSpaceVisit == idInvSpaceVisit && ip.qty >= 0).ToListAsync();
        }

        public async Task<List<InventoryMktgMaterial>> GetSynchroInventoryMktgMaterials(long idInvSpaceVisit)
        {
            return await this.database.Table<InventoryMktgMaterial>().Where(imm => imm.idInvSpaceVisit == idInvSpaceVisit).ToListAsync();
        }

        public async Task<List<InventoryMktgMaterialsCategories>> GetSynchroInventoryMktgMaterialsCategories(long idMktgMaterial)
        {
            return await this.database.Table<InventoryMktgMaterialsCategories>().Where(imc => imc.IdInvMktgMaterial == idMktgMaterial).ToListAsync();
        }

        public async Task<List<Contact>> GetSynchroContacts(int idPos)
        {
            // Contacts of the point of sale still flagged for insert or update.
            return await this.database.Table<Contact>().Where(c => c.idPos == idPos && (c.toBeInserted || c.toBeUpdated)).ToListAsync();
        }

        public async Task<List<VisitNote>> GetSynchroNotes(int visitId)
        {
            // After SaveVisitNote this holds at most one note per visit.
            return await this.database.Table<VisitNote>().Where(n => n.visitId == visitId).ToListAsync();
        }

        public async Task<List<VisitRating>> GetSynchroRating(int visitId)
        {
            return await this.database.Table<VisitRating>().Where(r => r.visitId == visitId).ToListAsync();
        }

        public async Task<List<ExternalPromotionEvaluation>> GetSynchroExternalPromotionEvaluation(int visitId)
        {
            // Only evaluations of the visit not yet marked as synchronized.
            return await this.database.Table<ExternalPromotionEvaluation>().Where(e => e.IdVisit == visitId && e.Synchronized == false).ToListAsync();
        }
        #endregion

        #region SettingConstant

        public async Task SaveSettingConstant(SettingConstant setting)
        {
            // Inserts when no setting has this SettingName. Otherwise UpdateAsync overwrites the
            // row matching the object's primary key.
            if (await this.GetSettingConstant(setting.SettingName) == null)
            {
                await this.database.InsertAsync(setting);
            }
            else
            {
                await this.database.UpdateAsync(setting);
            }
        }

        public async Task<SettingConstant> GetSettingConstant(string settingName)
        {
            return await this.database.Table<SettingConstant>().Where(s => s.SettingName == settingName).FirstOrDefaultAsync();
        }

        public async Task<int> DeleteSettingConstant(string settingName)
        {
            var settingConstant = await this.database.FindAsync<SettingConstant>(sc => sc.SettingName == settingName);
            if (settingConstant != null)
            {
                return await this.database.DeleteAsync(settingConstant);
            }

            return 0;
        }

        #endregion

        #region Contact

        public async Task<List<Contact>> GetContacts(int idPos)
        {
            // Enabled contacts plus disabled ones still flagged toBeUpdated. && binds tighter than
            // ||, so the filter reads isEnabled or (not isEnabled and toBeUpdated).
            return await this.database.Table<Contact>().Where(c => c.idPos == idPos && (c.isEnabled || !c.isEnabled && c.toBeUpdated)).ToListAsync();
        }

        public async Task<Contact> GetContact(int localId)
        {
            return await this.database.Table<Contact>().Where(c => c.localId == localId).FirstOrDefaultAsync();
        }

        public async Task SaveContacts(List<Contact> contacts)
        {
            // The list is iterated without a null check, so a null argument throws here.
            foreach (var contact in contacts)
            {
                await this.SaveContact(contact);
            }
        }

        public async Task SaveContact(Contact contact)
        {
            if (contact != null)
            {
                //Select the contact if already exists on local BD
                var contactDB = await this.database.Table<Contact>().Where(c => c.localId == contact.localId || (contact.Id > 0 && c.Id > 0 && c.Id == contact.Id) || (c.idPos == contact.idPos && c.name == contact.name && c.surname == contact.surname && c.area == contact.area && c.role == contact.role)).FirstOrDefaultAsync();

                // A stored contact counts as the same when it shares the localId, shares a
                // positive server Id, or matches on point of sale, name, surname, area and role.
                // When one is found and its dateUpd is not later, its localId is copied onto the
                // incoming contact before UpdateAsync; a later stored date leaves the stored
                // contact as it is.
                if (contactDB == null)
                {
                    await this.database.InsertAsync(contact);
                }
                else if (contactDB.dateUpd <= contact.dateUpd)
                {
                    contact.localId = contactDB.localId;
                    await this.database.UpdateAsync(contact);
                }
            }
        }

        public async Task DeleteContact(int localId)
        {
            var contact = await this.database.FindAsync<Contact>(c => c.localId == localId);

            if (contact != null)
            {
                await this.database.DeleteAsync(contact);
            }
        }

        #endregion

        #region Stock

        public async Task<List<Stock>> GetStock()
        {
            // Sorted by dateRef.
            return await this.database.Table<Stock>().OrderBy(s => s.dateRef).ToListAsync();
        }

        public async Task SaveStock(List<Stock> stock)
        {
            if (stock != null)
            {
                // Appended in one transaction, without checking for rows already stored.
                await this.database.InsertAllAsync(stock, true);
            }
        }

        public async Task DeleteStock()
        {
            // Clears stock by dropping and recreating the table rather than deleting rows, so
            // afterwards the table has the model's current columns.
            await this.database.DropTableAsync<Stock>();
            await this.database.CreateTableAsync<Stock>();
        }

        #endregion

        #region SellOut

        public async Task<List<SellOut>> GetSellOut()
        {
            return await this.database.Table<SellOut>().OrderBy(s => s.dateRef).ToListAsync();
        }

        public async Task SaveSellOut(List<SellOut> sellout)
        {
            if (sellout != null)
            {
                await this.database.InsertAllAsync(sellout, true);
            }
        }

        public async Task DeleteSellOut()
        {
            // Same drop-and-recreate clearing as DeleteStock.
            await this.database.DropTableAsync<SellOut>();
            await this.database.CreateTableAsync<SellOut>();
        }

        #endregion

        #region Share
        public async Task<List<Share>> GetShare()
        {
            return await this.database.Table<Share>().ToListAsync();
        }

        public async Task SaveShare(List<Share> share)
        {
            if (share != null)
            {
                await this.database.InsertAllAsync(share, true);
            }
        }

        public async Task DeleteShare()
        {
            // Same drop-and-recreate clearing as DeleteStock.
            await this.database.DropTableAsync<Share>();
            await this.database.CreateTableAsync<Share>();
        }

        #endregion

        #region ExternalPromotion
        public async Task DeleteAllPromo()
        {
            // Empties the promotion, promotion product and promotion order tables with raw SQL.
            // Evaluations are kept.
            await this.database.ExecuteAsync("delete from ExternalPromotion;");
            await this.database.ExecuteAsync("delete from ExternalPromotionProduct;");
            await this.database.ExecuteAsync("delete from ExternalPromotionOrder;");
        }

        public async Task SaveExternalPromotions(List<ExternalPromotion> listPromo)
        {
            // Inserts each promotion, then its products, then each product's orders, in that
            // order. Every level is insert-only, and a null list at any level throws when
            // iterated.
            foreach (var promo in listPromo)
            {
                await this.database.InsertAsync(promo);
                foreach (var prod in promo.PromotionProducts)
                {
                    await this.database.InsertAsync(prod);

                    foreach (var or in prod.ExternalOrders)
                    {
                        await this.database.InsertAsync(or);
                    }
                }
            }
        }

        public async Task<ExternalPromotion> GetExternalPromotionById(int idPromo = 0, bool populateDetail = false)
        {
            // Reads the matching rows as a list and returns the first, or null. With
            // populateDetail the products and their orders are loaded into the objects, at one
            // query per promotion and one per product.
            var listPromo = await this.database.Table<ExternalPromotion>().Where(u => u.Id == idPromo).ToListAsync();
            if (populateDetail)
            {
                foreach (var promo in listPromo)
                {
                    promo.PromotionProducts = await this.database.Table<ExternalPromotionProduct>().Where(u => u.IdPromotion == promo.Id).ToListAsync();

                    foreach (var prod in promo.PromotionProducts)
                    {
                        prod.ExternalOrders = await this.database.Table<ExternalPromotionOrder>().Where(u => u.IdPromotionProduct == prod.Id).ToListAsync();
                    }
                }
            }

            if (listPromo.Count == 0)
            {
                return null;
            }

            return listPromo[0];
        }

        public async Task<List<ExternalPromotion>> GetAllExternalPromotions(bool populateDetail = false)
        {

            // Same optional detail load as GetExternalPromotionById, over every stored promotion.
            var listPromo = await this.database.Table<ExternalPromotion>().ToListAsync();
            if (populateDetail)
            {
                foreach (var promo in listPromo)
                {
                    promo.PromotionProducts = await this.database.Table<ExternalPromotionProduct>().Where(u => u.IdPromotion == promo.Id).ToListAsync();

                    foreach (var prod in promo.PromotionProducts)
                    {
                        prod.ExternalOrders = await this.database.Table<ExternalPromotionOrder>().Where(u => u.IdPromotionProduct == prod.Id).ToListAsync();
                    }
                }
            }

            return listPromo;
        }

        public async Task<List<ExternalPromotion>> GetExternalPromotionsByIdChain(int idChain, bool populateDetail = false)
        {
            // Only the chain's promotions, with the same optional detail load.
            var listPromo = await this.database.Table<ExternalPromotion>()
                                .Where(u => u.IdChain == idChain)
                                .OrderBy(u => u.IdChain)
                                .ToListAsync();

            if (populateDetail)
            {
                foreach (var promo in listPromo)
                {
                    promo.PromotionProducts = await this.database.Table<ExternalPromotionProduct>().Where(u => u.IdPromotion == promo.Id).ToListAsync();

                    foreach (var prod in promo.PromotionProducts)
                    {
                        prod.ExternalOrders = await this.database.Table<ExternalPromotionOrder>().Where(u => u.IdPromotionProduct == prod.Id).ToListAsync();
                    }
                }
            }

            return listPromo;
        }

        public async Task<List<ExternalPromotionProduct>> GetProductsByIdPromotion(int idPromotion = 0)
        {
            // Products of one promotion, without their orders.
            return await this.database.Table<ExternalPromotionProduct>().Where(u => u.IdPromotion == idPromotion).ToListAsync();
        }

        public async Task<List<ExternalPromotionOrder>> GetOrdersByIdPromotion(int idPromotion = 0)
        {
            // Joins orders to their promotion products so each order also carries the product's
            // SKU, name and a combined description. The column aliases must match
            // ExternalPromotionOrder property names for QueryAsync to fill them. For example,
            // SkuProduct A1 and ProductName Ink give ProductDescription A1-Ink. The single ?
            // placeholder is bound to idPromotion.
            StringBuilder query = new StringBuilder();
            query.Append("SELECT \n");
            query.Append("\t    ordine.Id \n");
            query.Append("      ,ordine.IdWholeSaler \n");
            query.Append("      ,ordine.IdPromotionProduct \n");
            query.Append("      ,ordine.Quantity \n");
            query.Append("      ,ordine.OrderDate \n");
            query.Append("      ,ordine.DateIns \n");
            query.Append("      ,ordine.UserIns \n");
            query.Append("      ,ordine.Notes \n");
            query.Append("      ,ordine.LastDateUpd \n");
            query.Append("      ,ordine.LastUserUpd \n");
            query.Append("      ,ordine.OrderPrice \n");
            query.Append("      ,ordine.OrderType \n");
            query.Append("      ,ordine.Currency \n");
            query.Append("      ,ordine.IsEnabled \n");
            query.Append("      ,ordine.StockQuantity \n");
            query.Append("\t   ,ordine.LastUserUpdName \n");
            query.Append("\t   ,ordine.LastUserUpdSurname \n");
            query.Append("\t   ,ordine.LastUserUpdEmail \n");
            query.Append("\t   ,ordine.Wholesaler \n");
            query.Append("\t   ,prodotto.SkuProduct as Sku \n");
            query.Append("\t   ,prodotto.ProductName as ProductName  \n");
            query.Append("\t   ,prodotto.SkuProduct || '-' || prodotto.ProductName as ProductDescription \n");
            query.Append("\t  FROM ExternalPromotionOrder as ordine \n");
            query.Append("\t  JOIN ExternalPromotionProduct as prodotto ON ordine.IdPromotionProduct = prodotto.Id \n");
            query.Append("\t  WHERE prodotto.IdPromotion = ?");
            query.Append("\t  ORDER BY ordine.IdPromotionProduct");

            return await this.database.QueryAsync<ExternalPromotionOrder>(query.ToString(), idPromotion);


        }

        public async Task<List<ExternalPromotionOrder>> GetOrdersByIdProduct(int idProduct = 0)
        {
            return await this.database.Table<ExternalPromotionOrder>().Where(u => u.IdPromotionProduct == idProduct).ToListAsync();
        }

        public async Task<List<ExternalPromotionProduct>> GetDistinctProductsByIdPromo(int idPromo = 0)
        {
            // Returns one product per SkuProduct within the promotion, the one with the lowest Id.
            // For example, ids 4 and 7 sharing a SKU plus id 5 with another SKU give rows 4 and 5.
            StringBuilder query = new StringBuilder();
            query.Append("  SELECT * FROM ExternalPromotionProduct \n");
            query.Append("  WHERE Id IN \n");
            query.Append("  (SELECT MIN(Id) FROM ExternalPromotionProduct where IdPromotion = ? GROUP BY SkuProduct)");

            return await this.database.QueryAsync<ExternalPromotionProduct>(query.ToString(), idPromo);
        }

        public async Task<int> SaveExternalPromotionEvaluation(ExternalPromotionEvaluation evaluation)
        {
            if (evaluation != null)
            {
                // Returns the new rowid after an insert, the row count after an update, and 0 for
                // a null evaluation.
                if (await this.GetExternalPromotionEvaluationById(evaluation.Id) == null)
                {
                    await this.database.InsertAsync(evaluation);
                    return await this.database.ExecuteScalarAsync<int>("SELECT last_insert_rowid()");
                }
                else
                {
                    return await this.database.UpdateAsync(evaluation);
                }
            }

            return 0;
        }

        public async Task<ExternalPromotionEvaluation> GetExternalPromotionEvaluationById(long id)
        {
            return await this.database.Table<ExternalPromotionEvaluation>().Where(u => u.Id == id).FirstOrDefaultAsync();
        }

        public async Task<List<ExternalPromotionEvaluation>> GetExternalPromotionEvaluation(long idVisita, long idExternalPromotion)
        {
            return await this.database.Table<ExternalPromotionEvaluation>().Where(u => u.IdVisit == idVisita && u.IdExternalPromotion == idExternalPromotion).ToListAsync();
        }

        public async Task<List<ExternalPromotionEvaluation>> GetExternalPromotionEvaluationOnCurrentSpace(long idVisita, long idInvSpaceVisit)
        {
            return await this.database.Table<ExternalPromotionEvaluation>().Where(u => u.IdVisit == idVisita && u.IdInvSpaceVisit == idInvSpaceVisit).ToListAsync();
        }

        public async Task<int> DeleteExternalPromotionEvaluation(long idVisita)
        {
            // Deletes every evaluation of the visit and always returns 0, not the number deleted.
            var listPromoEval = await this.database.Table<ExternalPromotionEvaluation>().Where(u => u.IdVisit == idVisita).ToListAsync();
            foreach (var item in listPromoEval)
            {
                await this.database.DeleteAsync(item);
            }

            return 0;
        }

        #endregion



        #region "InventoryProductLastVisit"

        public async Task<List<InventoryProductLastVisit>> GetLastInventoryProductsByIdPos(int idPos)
        {
            return await this.database.Table<InventoryProductLastVisit>().Where(plv => plv.idPos == idPos).ToListAsync();
        }

        public async Task<List<InventoryProductLastVisit>> GetLastInventoryProductsByIdInvSpace(long idInvSpace)
        {
            return await this.database.Table<InventoryProductLastVisit>().Where(plv => plv.idInvSpace == idInvSpace).ToListAsync();
        }
        public async Task<int> DeleteLastInventoryProductsByIdPos(int idPos)
        {
            // Removes the point of sale's snapshot rows one at a time. The return value is always
            // 0.
            var listLastInvsProd = await this.database.Table<InventoryProductLastVisit>().Where(plv => plv.idPos == idPos).ToListAsync();
            if (listLastInvsProd != null && listLastInvsProd.Count > 0)
            {
                foreach (InventoryProductLastVisit invLastVisits in listLastInvsProd)
                {
                    await this.database.DeleteAsync(invLastVisits);
                }
            }
            return 0;
        }

        public async Task<int> SaveLastInventoryProductsLastVisit(List<InventoryProductLastVisit> listInvProd)
        {
            // Each item is inserted separately, outside a transaction, and the method returns 0.
            // QuitVisit clears the point of sale's rows through
            // DeleteLastInventoryProductsByIdPos.
            foreach (InventoryProductLastVisit prodLastVisit in listInvProd)
            {
                await this.database.InsertAsync(prodLastVisit);
            }

            return 0;
        }
        #endregion
    }
}
