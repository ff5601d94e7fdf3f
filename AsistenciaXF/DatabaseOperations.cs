/*
 * Wraps one SQLite file, opened with the path and flags from Constants, behind a lazily built
 * singleton. Awaiting Instance runs the constructor, which assigns the static connection, and then
 * creates every table before handing the object out. Every other member goes through that one
 * static connection and returns the library's task unawaited, so errors surface where the caller
 * awaits. Attendance marks and log rows are picked out by Procesado=0 and flipped to 1 by id, and
 * the catalogue tables offer delete-all plus insert so their contents can be replaced.
 */
using AsistenciaXF.Models;
using Nito.AsyncEx;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AsistenciaXF
{
    public class DatabaseOperations
    {

        /// <summary>
        /// Shared by every instance and every method; it stays null until the constructor runs, so
        /// any query issued before that fails with a null reference.
        /// </summary>
        static SQLiteAsyncConnection Database;

        /// <summary>
        /// The factory runs once, on the first await, and later awaits get the same instance. The
        /// object is constructed first because the table creation below uses the connection the
        /// constructor assigns.
        /// </summary>
        public static readonly AsyncLazy<DatabaseOperations> Instance = new AsyncLazy<DatabaseOperations>(async () =>
        {
            var instance = new DatabaseOperations();

            // CreateTableAsync only creates a table that is absent, so running this on each start
            // keeps existing rows.
            await Database.CreateTableAsync<TabMotivoHExtras>();
            await Database.CreateTableAsync<TabURLApiRest>();
            await Database.CreateTableAsync<TabMarcaciones>();
            await Database.CreateTableAsync<TabUsuarios>();
            await Database.CreateTableAsync<TabEmpleados>();
            await Database.CreateTableAsync<TabLog>();
            await Database.CreateTableAsync<TabSedeCCostosCliente>();
            await Database.CreateTableAsync<TabSedes>();
            await Database.CreateTableAsync<TabCorporaciones>();
            await Database.CreateTableAsync<TabEmpresas>();
            await Database.CreateTableAsync<TabUbicacion>();
            await Database.CreateTableAsync<TabConfiguracion>();
            await Database.CreateTableAsync<TabConfiguracionLocal>();
            return instance;
        });

        /// <summary>
        /// Each construction opens a new connection and replaces the static one seen by all
        /// instances.
        /// </summary>
        public DatabaseOperations()
        {
            Database = new SQLiteAsyncConnection(Constants.DatabasePath, Constants.Flags);
        }

        public Task<List<TabMarcaciones>> MarcacionesSelectYaMarco(string CodEmpleado, string FechaMarcacion)
        {
            // An aggregate without GROUP BY always yields one row, even with no match, and then
            // both columns come back null. With matches, SQLite takes the bare FechaHoraMarcacion
            // from the row holding the max id. The date test compares the first ten characters of
            // the stored text, so a value stored as 'yyyy-MM-dd HH:mm' needs FechaMarcacion in
            // 'yyyy-MM-dd' form.
            return Database.QueryAsync<TabMarcaciones>("select max(idMarcacion) as idMarcacion, FechaHoraMarcacion from tabmarcaciones where CodEmpleado=? and substr(FechaHoraMarcacion,1,10)=?", CodEmpleado, FechaMarcacion);
        }

        public Task<List<TabMarcaciones>> MarcacionesSelectNoProcesadosConFoto()
        {
            // A row whose NombreImagen is NULL passes neither this filter nor the one in
            // MarcacionesSelectNoProcesadosSinFoto, because comparing NULL with '' is never true.
            return Database.QueryAsync<TabMarcaciones>("select * from TabMarcaciones where Procesado=0 and NombreImagen!=''");
        }

        public Task<List<ListaMarcaciones>> MarcacionesSelect()
        {
            // Only marks whose five key columns match an employee appear. The label goes into the
            // FechaHoraMarcacion property, and a NULL TipoMarcacion or timestamp makes the whole
            // label NULL. Sorting is on the stored text, so these 50 rows are the latest only if
            // that format sorts chronologically.
            return Database.QueryAsync<ListaMarcaciones>(@"Select a.NombreEmpleado, 
                'T.m. ' || TipoMarcacion || ' - ' || b.FechaHoraMarcacion as FechaHoraMarcacion
                from TabEmpleados as a inner join TabMarcaciones as b on 	a.CodCorp=b.CodCorp and a.CodEmpresa=b.CodEmpresa and 
                a.CodSede=b.CodSede and a.CodSedeCCostoCliente=b.CodSedeCCostoCliente and a.CodEmpleado=b.CodEmpleado 
                order by b.FechaHoraMarcacion DESC LIMIT 50");
        }

        public Task<List<TabMarcaciones>> MarcacionesSelectNoProcesadosSinFoto()
        {
            return Database.QueryAsync<TabMarcaciones>("select * from TabMarcaciones where Procesado=0 and NombreImagen=''");
        }

        public Task<int> MarcacionesInsert(TabMarcaciones item)
        {
            return Database.InsertAsync(item);
        }

        public Task<int> MarcacionesUpdateNoProcesados(int IdMarcacion)
        {
            // Returns the rows changed, which is 0 when no mark has that id; repeating the call
            // changes nothing more.
            return Database.ExecuteAsync("update TabMarcaciones set procesado=1 where IdMarcacion=?",IdMarcacion);
        }

        public Task<int> MotivoHExtrasInsert(TabMotivoHExtras item)
        {
            return Database.InsertAsync(item);
        }

        public Task<int> MotivoHExtrasUpdate(TabMotivoHExtras item)
        {
            // UpdateAsync finds the row by the item's primary key, so the item must carry the key
            // of an existing row.
            return Database.UpdateAsync(item);
        }

        public Task<int> MotivoHExtrasDelete(TabMotivoHExtras item)
        {
            return Database.DeleteAsync(item);
        }

        public Task<int> MotivoHExtrasDeleteAll<T>()
        {
            // T is not used: this always empties TabMotivoHExtras and returns how many rows were
            // removed, as do the other DeleteAll methods for their own tables.
            return Database.DeleteAllAsync<TabMotivoHExtras>();
        }

        public Task<List<TabMotivoHExtras>> MotivoHExtrasSelect()
        {
            // Only active reasons (EstadoMotivoHExtras=1) come back, with just the three listed
            // columns filled and other properties left at their defaults.
            return Database.QueryAsync<TabMotivoHExtras>("select IDMotivoHExtras, DescripcionMotivoHExtras, EstadoMotivoHExtras from TabMotivoHExtras where EstadoMotivoHExtras=1");
        }

        public Task<List<TabMotivoHExtras>> MotivoHExtrasSelectWh(int IDMotivoHExtras)
        {
            // Unlike MotivoHExtrasSelect, this does not filter by state, so inactive reasons are
            // found too; an unknown id gives an empty list.
            return Database.QueryAsync<TabMotivoHExtras>("select IDMotivoHExtras, DescripcionMotivoHExtras, EstadoMotivoHExtras from TabMotivoHExtras where IDMotivoHExtras=?", IDMotivoHExtras);
        }

        public Task<int> URLApiRestInsert(TabURLApiRest item)
        {
            return Database.InsertAsync(item);
        }

        public Task<int> URLApiRestUpdate(TabURLApiRest item)
        {
            return Database.UpdateAsync(item);
        }
        public Task<List<TabURLApiRest>> URLApiRestSelect()
        {
            // Only the url column is read, so every other property of the returned items keeps its
            // default.
            return Database.QueryAsync<TabURLApiRest>("select url from TabURLApiRest");
        }




        public Task<int> LogInsert(TabLog item)
        {
            return Database.InsertAsync(item);
        }

        public Task<List<TabLog>> LogSelect()
        {
            return Database.QueryAsync<TabLog>("select IDLog, FechaLog, Mensaje, Procesado from TabLog order by IDLog Desc");
        }

        public Task<List<TabLog>> LogSelectNoProcesados()
        {
            return Database.QueryAsync<TabLog>("select IDLog, FechaLog, Mensaje, Procesado from TabLog where Procesado=0");
        }

        public Task<int> LogSelectNoProcesadosUpdate(int IDLog)
        {
            // Once marked, the entry no longer appears in LogSelectNoProcesados.
            return Database.ExecuteAsync("update TabLog set Procesado=1 where IDLog=?", IDLog);
        }



        //////////// - TABLAS - /////////

        public Task<int> UsuarioDeleteAll<T>()
        {
            return Database.DeleteAllAsync<TabUsuarios>();
        }

        public Task<int> CorporacionesInsert(TabCorporaciones item)
        {
            return Database.InsertAsync(item);
        }

        public Task<int> CorporacionesDeleteAll<T>()
        {
            return Database.DeleteAllAsync<TabCorporaciones>();
        }

        public Task<int> EmpresasInsert(TabEmpresas item)
        {
            return Database.InsertAsync(item);
        }

        public Task<int> EmpresasDeleteAll<T>()
        {
            return Database.DeleteAllAsync<TabEmpresas>();
        }

        public Task<List<TabEmpresas>> EmpresasSelectApiKey(string CodCorp,string CodEmpresa)
        {
            // Only APIKey is filled; an unmatched CodCorp and CodEmpresa pair gives an empty list.
            return Database.QueryAsync<TabEmpresas>("select APIKey from TabEmpresas where CodCorp=? and CodEmpresa=?", CodCorp, CodEmpresa);
        }

        public Task<List<TabEmpresas>> EmpresasSelect()
        {
            return Database.QueryAsync<TabEmpresas>("select * from TabEmpresas");
        }

        public Task<int> SedesInsert(TabSedes item)
        {
            return Database.InsertAsync(item);
        }

        public Task<int> SedesDeleteAll<T>()
        {
            return Database.DeleteAllAsync<TabSedes>();
        }

        public Task<int> SedeCCostosClienteInsert(TabSedeCCostosCliente item)
        {
            return Database.InsertAsync(item);
        }

        public Task<int> SedeCCostosClienteDeleteAll<T>()
        {
            return Database.DeleteAllAsync<TabSedeCCostosCliente>();
        }

        public Task<int> EmpleadosInsert(TabEmpleados item)
        {
            return Database.InsertAsync(item);
        }

        public Task<int> EmpleadosUpdate(TabEmpleados item)
        {
            return Database.UpdateAsync(item);
        }

        public Task<List<TabEmpleados>> EmpleadosSelectCount(string CodEmpleado)
        {
            // Returns rows, not a number: one item per matching employee with only these three
            // columns set, and an empty list when the code is unknown.
            return Database.QueryAsync<TabEmpleados>("select NombreEmpleado,CodTarjeta,EstadoEmpleado from TabEmpleados where CodEmpleado=?", CodEmpleado);
        }

        public Task<List<TabEmpleados>> EmpleadosSelectWheret(string CodEmpleado)
        {
            return Database.QueryAsync<TabEmpleados>("select * from TabEmpleados where CodEmpleado=?", CodEmpleado);
        }

        public Task<List<TabEmpleados>> EmpleadosSelect(string CodEmpleado)
        {
            return Database.QueryAsync<TabEmpleados>("select * from TabEmpleados where CodEmpleado=?", CodEmpleado);
        }

        public Task<int> EmpleadosDeleteAll<T>()
        {
            return Database.DeleteAllAsync<TabEmpleados>();
        }


        public Task<int> ConfiguracionInsert(TabConfiguracion item)
        {
            return Database.InsertAsync(item);
        }

        public Task<int> ConfiguracionDeleteAll<T>()
        {
            return Database.DeleteAllAsync<TabConfiguracion>();
        }

        public Task<List<TabConfiguracion>> ConfiguracionSelect()
        {
            return Database.QueryAsync<TabConfiguracion>("select * from TabConfiguracion");
        }
        public Task<int> ConfiguracionUpdate(TabConfiguracion item)
        {
            return Database.UpdateAsync(item);
        }


        public Task<int> ConfiguracionLocalInsert(TabConfiguracionLocal item)
        {
            return Database.InsertAsync(item);
        }

        public Task<List<TabConfiguracionLocal>> ConfiguracionLocalSelect()
        {
            return Database.QueryAsync<TabConfiguracionLocal>("select * from TabConfiguracionLocal");
        }

        public Task<int> ConfiguracionLocalFotoUpdate(int FotoRotacion)
        {
            // There is no WHERE clause, so every row of TabConfiguracionLocal gets the value; with
            // an empty table nothing changes and the result is 0.
            return Database.ExecuteAsync("update TabConfiguracionLocal set FotoRotacion=?", FotoRotacion);
        }


        public Task<int> ConfiguracionLocalCamaraUpdate(int CamaraRotacion)
        {
            // The same whole-table update as ConfiguracionLocalFotoUpdate, applied to the camera
            // column.
            return Database.ExecuteAsync("update TabConfiguracionLocal set CamaraRotacion=?", CamaraRotacion);
        }

    }
}
